/*
 * Checks DENLib's name registries, its readiness check and the TABSLib table properties. The
 * registries are expected to keep the first entry under a name and to refuse empty names and
 * nulls. Readiness depends on every game table being present. Each TABSLib property whose name
 * starts with m_ must read and write the private field of the same name on the game's content
 * database or asset loader.
 */
using System;
using System.Linq;
using System.Reflection;
using DirectEmbedNest.Libraries;
using DirectEmbedNest.Utilities;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace DirectEmbedNest.Tests
{
	public class LibraryTests : PluginTest
	{
		[Fact]
		public void RegistriesKeepTheFirstOfANameAndRefuseEmptyNamesAndNulls()
		{
			GameObject first = new GameObject("First");
			GameObject second = new GameObject("Second");
			Assert.True(DENLib.AddObject("Registry Object", first));
			// A second entry under a taken name is refused, and GetObjects never lists it.
			Assert.False(DENLib.AddObject("Registry Object", second));
			Assert.False(DENLib.AddObject("", second));
			Assert.False(DENLib.AddObject("Null Object", null));
			Assert.Same(first, DENLib.GetObject("Registry Object"));
			Assert.Null(DENLib.GetObject("Null Object"));
			Assert.Contains(first, DENLib.GetObjects());
			Assert.DoesNotContain(second, DENLib.GetObjects());

			UnitBlueprint blueprint = ScriptableObject.CreateInstance<UnitBlueprint>();
			UnitBlueprint other = ScriptableObject.CreateInstance<UnitBlueprint>();
			Assert.True(DENLib.AddBlueprint("Registry Blueprint", blueprint));
			Assert.False(DENLib.AddBlueprint("Registry Blueprint", other));
			Assert.False(DENLib.AddBlueprint("", other));
			Assert.False(DENLib.AddBlueprint("Null Blueprint", null));
			Assert.Same(blueprint, DENLib.GetBlueprint("Registry Blueprint"));
			Assert.Null(DENLib.GetBlueprint("Null Blueprint"));
			Assert.Contains(blueprint, DENLib.GetBlueprints());
			Assert.DoesNotContain(other, DENLib.GetBlueprints());
		}

		[Fact]
		public void DatabaseIsReadyOnlyWithAllItsTables()
		{
			Assert.True(DENLib.IsDatabaseReady());

			var unitBases = TABSLib.m_unitBases;
			// One missing table makes the database unready, and InitObject then gives null;
			// finally restores the table because every test shares the database.
			TABSLib.m_unitBases = null;
			try
			{
				Assert.False(DENLib.IsDatabaseReady());
				GameObject weapon = new GameObject("Unready Weapon");
				weapon.AddComponent<WeaponItem>();
				Assert.Null(UTICreate.InitObject("Unready Weapon", weapon, null, "Tests", 32, 1));
			}
			finally
			{
				TABSLib.m_unitBases = unitBases;
			}
		}

		[Fact]
		public void TableAccessorsReachTheGamesOwnTables()
		{
			foreach (PropertyInfo table in typeof(TABSLib).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(property => property.Name.StartsWith("m_")))
			{
				// m_nonStreamableAssets is a field of AssetLoader; every other table is a field of
				// LandfallContentDatabase.
				object owner = table.Name == "m_nonStreamableAssets" ? (object)TABSLib.AssetLoader : TABSLib.landfallContentDatabase;
				FieldInfo field = owner.GetType().GetField(table.Name, BindingFlags.Instance | BindingFlags.NonPublic);
				object own = field.GetValue(owner);
				Assert.Same(own, table.GetValue(null));

				// An empty array or a new empty collection, so that a write through the property
				// can be told apart from the game's own object by reference.
				object replacement = table.PropertyType.IsArray
					? Array.CreateInstance(table.PropertyType.GetElementType(), 0)
					: Activator.CreateInstance(table.PropertyType);
				table.SetValue(null, replacement);
				try
				{
					Assert.Same(replacement, field.GetValue(owner));
				}
				finally
				{
					table.SetValue(null, own);
				}
			}

			UnitBlueprint blueprint = ScriptableObject.CreateInstance<UnitBlueprint>();
			TABSLib.m_unitBlueprints.Add(new DatabaseID(33, 1), blueprint);
			Assert.Same(blueprint, TABSLib.landfallContentDatabase.GetUnitBlueprint(new DatabaseID(33, 1)));
		}
	}
}
