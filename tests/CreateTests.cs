/*
 * Checks the creation helpers against the game's content tables, reached through TABSLib and kept
 * in one static ContentDatabase instance that every test shares. CreateFaction and CreateUnit are
 * checked for the ID they pick, the fields they fill and where they register the result.
 * InitObject is run for each entity kind and for plain, unknown, null and unnamed input. Each test
 * also checks that what it clones from, the default unit blueprint or the prefab, comes out
 * unchanged, and it puts back in a finally block any table entry it removes.
 */
using System;
using System.Collections.Generic;
using DirectEmbedNest.Libraries;
using DirectEmbedNest.Utilities;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.Workshop;
using UnityEngine;
using Xunit;

namespace DirectEmbedNest.Tests
{
	public class CreateTests : PluginTest
	{
		/// <summary>
		/// Same ID the content database's constructor registers its default unit under, so
		/// GetUnitBlueprint with it returns that blueprint.
		/// </summary>
		private static readonly DatabaseID DefaultUnitID = new DatabaseID(-1, 1166250463);

		/// <summary>
		/// An entity of none of the kinds the game tables are sorted by; each instance, and each
		/// copy made by Instantiate, gets its own DatabaseEntity.
		/// </summary>
		private class OtherEntity : MonoBehaviour, IDatabaseEntity
		{
			public DatabaseEntity Entity { get; } = new DatabaseEntity(WorkshopContentType.Item);
		}

		[Fact]
		public void CreateFactionTakesTheFirstFreeFactionID()
		{
			// Taking the first free ID from 500 here means the faction below, which starts from
			// the same number, is expected at 501.
			UTICreate.CreateFaction("Taken Faction", null, false, false, default, 0, 500);
			Sprite icon = new Sprite();
			Color color = new Color(1f, 0.5f, 0f, 1f);

			Faction faction = UTICreate.CreateFaction("Test Faction", icon, true, true, color, 3, 500);

			Assert.Same(faction, TABSLib.m_factions[new DatabaseID(501)]);
			Assert.Equal("Test Faction", faction.Entity.Name);
			Assert.Equal("Test Faction", faction.name);
			Assert.Same(icon, faction.Entity.SpriteIcon);
			Assert.Equal(color, faction.m_FactionColor);
			Assert.Equal(3, faction.index);
			Assert.True(faction.m_displayFaction);
			Assert.Equal(true, faction.ForceGetField("m_isSecret"));
			Assert.Equal(true, faction.ForceGetField("m_lockSecrets"));
			Assert.Empty(faction.Units);
		}

		[Fact]
		public void CreateUnitClonesTheDefaultBlueprintIntoTheGame()
		{
			UnitBlueprint defaultUnit = TABSLib.landfallContentDatabase.GetUnitBlueprint(DefaultUnitID);
			// Kept so the end of the test can show that the new GUID and name went into the
			// clone's own entity, not into the default's.
			string defaultName = defaultUnit.Entity.Name;
			Faction faction = UTICreate.CreateFaction("Unit Faction", null, true, false, default, 0, 600);
			Sprite icon = new Sprite();

			UnitBlueprint archer = UTICreate.CreateUnit("Test Archer", 150, 42, 0, faction, icon);
			UnitBlueprint pikeman = UTICreate.CreateUnit("Test Pikeman", 200, 42, 0, faction, null);

			// The ID number comes from the persistent name registry and is paired with the mod ID
			// 42 passed in.
			Assert.True(UTITech.TryGetPersistentUnitID("Test Archer", out int id));
			DatabaseID guid = new DatabaseID(42, id);
			Assert.NotSame(defaultUnit, archer);
			Assert.Equal(guid, archer.Entity.GUID);
			Assert.Equal("Test Archer", archer.Entity.Name);
			Assert.Same(icon, archer.Entity.SpriteIcon);
			Assert.Equal(150u, archer.forceCost);
			Assert.IsType<KeepPreferredDistance>(Assert.Single(archer.MovementComponents));
			Assert.IsType<EnemyLeastWeightTargeting>(archer.TargetingComponent);
			Assert.Equal(new[] { archer, pikeman }, faction.Units);
			Assert.Same(archer, DENLib.GetBlueprint("Test Archer"));
			Assert.Contains(archer, (List<UnitBlueprint>)DM.ContentDatabase.Instance().ForceGetField("m_userUnitBlueprints"));
			Assert.Same(archer, TABSLib.landfallContentDatabase.GetUnitBlueprint(guid));
			Assert.Equal(DefaultUnitID, defaultUnit.Entity.GUID);
			Assert.Equal(defaultName, defaultUnit.Entity.Name);

			// A name already in use gives null and adds nothing to the faction.
			Assert.Null(UTICreate.CreateUnit("Test Archer", 150, 42, 0, faction, icon));
			Assert.Equal(new[] { archer, pikeman }, faction.Units);

			// Without the default blueprint CreateUnit is expected to give null; finally restores
			// the blueprint because the database instance is static and later tests need it.
			TABSLib.m_unitBlueprints.Remove(DefaultUnitID);
			try
			{
				Assert.Null(UTICreate.CreateUnit("Test Orphan", 100, 42, 0, faction, icon));
			}
			finally
			{
				TABSLib.m_unitBlueprints.Add(DefaultUnitID, defaultUnit);
			}
		}

		[Fact]
		public void InitObjectRegistersACopyOfEachKindInTheGame()
		{
			// Pairs each entity component type with the game table its copy must land in; a Func
			// reads the table property at assertion time.
			var kinds = new (Type component, Func<Dictionary<DatabaseID, GameObject>> table)[]
			{
				(typeof(WeaponItem), () => TABSLib.m_weapons),
				(typeof(PropItem), () => TABSLib.m_characterProps),
				(typeof(SpecialAbility), () => TABSLib.m_combatMoves),
				(typeof(ProjectileEntity), () => TABSLib.m_projectiles),
				(typeof(Unit), () => TABSLib.m_unitBases)
			};
			UnitBlueprint defaultUnit = TABSLib.landfallContentDatabase.GetUnitBlueprint(DefaultUnitID);
			string defaultName = defaultUnit.Entity.Name;
			Sprite icon = new Sprite();
			// Occupies (77, 5), so the first copy moves on to 6; every copy also enters
			// m_nonStreamableAssets, so the kind at index i is expected at 6 + i even though each
			// kind has its own table.
			TABSLib.m_nonStreamableAssets[new DatabaseID(77, 5)] = new GameObject("Taken");

			for (int i = 0; i < kinds.Length; i++)
			{
				GameObject prefab = new GameObject("Prefab");
				// The entity sits on a child, so InitObject has to search below the root.
				GameObject model = new GameObject("Model");
				model.transform.parent = prefab.transform;
				IDatabaseEntity source = (IDatabaseEntity)model.AddComponent(kinds[i].component);
				string name = "Init " + kinds[i].component.Name;

				GameObject copy = UTICreate.InitObject(name, prefab, icon, "TestMod", 77, 5);

				DatabaseID guid = new DatabaseID(77, 6 + i);
				// includeInactive is needed: the copy is inactive, and without it
				// GetComponentInChildren gives null for an inactive object.
				IDatabaseEntity entity = copy.GetComponentInChildren<IDatabaseEntity>(true);
				Assert.NotSame(prefab, copy);
				Assert.Equal("TestMod:" + name, copy.name);
				Assert.Equal("DEN_ObjectPool", copy.transform.parent.gameObject.name);
				Assert.False(copy.activeInHierarchy);
				Assert.Equal(HideFlags.DontSave, copy.hideFlags);
				Assert.Equal(HideFlags.DontSave, copy.transform.GetChild(0).gameObject.hideFlags);
				Assert.Equal(guid, entity.Entity.GUID);
				Assert.Equal(name, entity.Entity.Name);
				Assert.Same(icon, entity.Entity.SpriteIcon);
				Assert.Same(copy, TABSLib.m_nonStreamableAssets[guid]);
				Assert.Same(copy, kinds[i].table()[guid]);
				if (entity is CharacterItem item)
					Assert.Equal(true, item.ForceGetField("m_showInEditor"));

				// The prefab and its entity must come out untouched, so the renaming, flagging and
				// ID setting all happened on the copy.
				Assert.Equal("Prefab", prefab.name);
				Assert.Equal(HideFlags.None, prefab.hideFlags);
				Assert.Equal(default(DatabaseID), source.Entity.GUID);
				Assert.Null(source.Entity.Name);
				// A name already registered gives back the first copy, whatever prefab is passed.
				Assert.Same(copy, UTICreate.InitObject(name, new GameObject("Another"), null, "TestMod", 77, 5));
			}

			Assert.Same(defaultUnit, TABSLib.landfallContentDatabase.GetUnitBlueprint(DefaultUnitID));
			Assert.Equal(DefaultUnitID, defaultUnit.Entity.GUID);
			Assert.Equal(defaultName, defaultUnit.Entity.Name);
		}

		[Fact]
		public void InitObjectBranchesOnTheEntityAndRefusesNullsAndEmptyNames()
		{
			int assets = TABSLib.m_nonStreamableAssets.Count;
			// An object with no entity is registered by name only and adds nothing to
			// m_nonStreamableAssets.
			GameObject plain = UTICreate.InitObject("Plain Object", new GameObject("Plain"), null, "TestMod", 78, 1);
			Assert.Same(plain, DENLib.GetObject("Plain Object"));
			Assert.Equal(assets, TABSLib.m_nonStreamableAssets.Count);

			GameObject other = new GameObject("Other");
			other.AddComponent<OtherEntity>();
			GameObject kept = UTICreate.InitObject("Other Kept", other, null, "TestMod", 78, 3);
			// Same prefab and start ID twice: the first copy keeps (78, 3), and the second is
			// expected to get another ID and still be registered under it.
			GameObject generated = UTICreate.InitObject("Other Generated", other, null, "TestMod", 78, 3);
			Assert.Equal(new DatabaseID(78, 3), kept.GetComponent<OtherEntity>().Entity.GUID);
			DatabaseID generatedID = generated.GetComponent<OtherEntity>().Entity.GUID;
			Assert.NotEqual(new DatabaseID(78, 3), generatedID);
			Assert.Same(generated, TABSLib.m_nonStreamableAssets[generatedID]);
			Assert.Same(generated, DENLib.GetObject("Other Generated"));

			Assert.Null(UTICreate.InitObject("Null Object", null, null, "TestMod", 78, 1));
			Assert.Null(UTICreate.InitObject("", new GameObject("Nameless"), null, "TestMod", 78, 1));
		}
	}
}
