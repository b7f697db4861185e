/*
 * Checks the helper classes. For UTITech these are persistent unit IDs read from a registry file
 * and checked against the game's unit blueprints, the asset ID search, blueprint cloning and the
 * reflection and hierarchy helpers. For UTIInsert they are the merging of sound banks, music and
 * maps into the game's services and tables. PrimitiveHelper and ICat.SetTag are checked as well.
 * Tests that add entries to the shared game tables remove them again in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DirectEmbedNest.Libraries;
using DirectEmbedNest.Utilities;
using Landfall.TABS;
using UnityEngine;
using Xunit;
using static DirectEmbedNest.Utilities.UTITech;

namespace DirectEmbedNest.Tests
{
	public class UtilityTests : PluginTest
	{
		/// <summary>
		/// The unit ID registry as an earlier session left it, written before the plug-in loads.
		/// </summary>
		public static readonly string[] SavedRegistry =
		{
			"# Direct_Embed_Nest persistent unit IDs",
			"Saved Knight\t40",
			"No Tab 41",
			"\t41",
			"Trailing Tab\t",
			"Bad Number\tforty",
			"Zero\t0",
			"Saved Knight\t42",
			"Repeat ID\t40",
			"Moved Unit\t43",
			"Sword\\\\thing\\tTab\\r\\nBreak\t44"
		};

		/// <summary>
		/// Only some SavedRegistry lines are expected to count: Saved Knight keeps 40 and its later
		/// line with 42 is dropped, and the escaped sword name keeps 44. Lines with no tab, an
		/// empty name, no number, a non-number or 0 are passed over, and so is Repeat ID, whose 40
		/// is already taken.
		/// </summary>
		[Fact]
		public void PersistentUnitIDsComeBackFromTheRegistryFile()
		{
			Assert.Equal(40, UTITech.GetPersistentUnitID("Saved Knight", 50, 1));
			// In the file, \\ reads back as one backslash, \t as a tab and \r\n as a line break,
			// so the saved name holds a backslash, a tab and CR LF.
			Assert.True(UTITech.TryGetPersistentUnitID("Sword\\thing\tTab\r\nBreak", out int escaped));
			Assert.Equal(44, escaped);
			foreach (string passedOver in new[] { "No Tab 41", "Trailing Tab", "Bad Number", "Zero", "Repeat ID" })
				Assert.False(UTITech.TryGetPersistentUnitID(passedOver, out _));

			UnitBlueprint other = ScriptableObject.CreateInstance<UnitBlueprint>();
			TABSLib.m_unitBlueprints.Add(new DatabaseID(50, 41), other);
			TABSLib.m_unitBlueprints.Add(new DatabaseID(50, 43), other);
			try
			{
				string newName = "New\\nUnit\tOne";
				// Start 40: 40 is Saved Knight's and 41 holds another blueprint, so 42 is the
				// first free ID, which also shows the duplicate Saved Knight line reserved
				// nothing.
				Assert.Equal(42, UTITech.GetPersistentUnitID(newName, 50, 40));
				// Written back escaped, with the backslash doubled and the tab turned into \t, so
				// the line's only real tab is the separator.
				Assert.Contains("New\\\\nUnit\\tOne\t42", File.ReadAllLines(Path.Combine(ConfigPath, "Direct_Embed_NestUnitIDs.cfg")));
				Assert.Equal(newName, UTITech.FormatUnescapeUnitName(UTITech.FormatUnitName(newName)));

				// Moved Unit's ID 43 now holds another blueprint, so it moves on: 42 is the new
				// unit's, 43 is taken and 44 is the sword's, giving 45, which the registry then
				// keeps.
				Assert.Equal(45, UTITech.GetPersistentUnitID("Moved Unit", 50, 40));
				Assert.True(UTITech.TryGetPersistentUnitID("Moved Unit", out int moved));
				Assert.Equal(45, moved);
			}
			finally
			{
				TABSLib.m_unitBlueprints.Remove(new DatabaseID(50, 41));
				TABSLib.m_unitBlueprints.Remove(new DatabaseID(50, 43));
			}
		}

		[Fact]
		public void InsertSoundsAppendsCategoriesRoutedToTheFirstMixerGroup()
		{
			SoundBank gameBank = ServiceLocator.GetService<SoundPlayer>().soundBank;
			SoundBankCategory[] own = gameBank.Categories;
			SoundBankCategory[] added = { new SoundBankCategory { categoryName = "Swords" }, new SoundBankCategory { categoryName = "Bows" }, new SoundBankCategory { categoryName = "Horns" } };

			// The categories of both banks are appended in order after the game's own, and each
			// one is routed to the mixer group of the game's first category.
			UTIInsert.InsertSounds(TABSLib.landfallContentDatabase, new[] { new SoundBank { Categories = added.Take(2).ToArray() }, new SoundBank { Categories = added.Skip(2).ToArray() } });

			Assert.Equal(own.Concat(added), gameBank.Categories);
			Assert.All(added, category => Assert.Same(own[0].categoryMixerGroup, category.categoryMixerGroup));
		}

		[Fact]
		public void InsertMusicsAddsSongsKeyedByCategoryAndKeepsTheFirst()
		{
			MusicHandler music = ServiceLocator.GetService<MusicHandler>();
			SoundBankCategory[] own = music.bank.Categories;
			AudioClip clip = new AudioClip();
			SoundEffectInstance theme = NewEffect("Theme", clip);
			SoundBankCategory battle = new SoundBankCategory { categoryName = "Battle", soundEffects = new[] { theme } };
			SoundBankCategory again = new SoundBankCategory { categoryName = "Battle", soundEffects = new[] { NewEffect("Theme", new AudioClip()) } };

			// Songs are keyed category/soundRef and take the first clip of the first clip type;
			// the second insert under Battle/Theme keeps the first song, but its category is still
			// appended.
			UTIInsert.InsertMusics(TABSLib.landfallContentDatabase, new[] { new SoundBank { Categories = new[] { battle } } });
			UTIInsert.InsertMusics(TABSLib.landfallContentDatabase, new[] { new SoundBank { Categories = new[] { again } } });

			SongInstance song = music.m_songs["Battle/Theme"];
			Assert.Same(clip, song.clip);
			Assert.Same(theme, song.soundEffectInstance);
			Assert.Equal("Battle/Theme", song.songRef);
			Assert.Equal(own.Concat(new[] { battle, again }), music.bank.Categories);
		}

		private static SoundEffectInstance NewEffect(string soundRef, AudioClip clip)
		{
			return new SoundEffectInstance { soundRef = soundRef, clipTypes = new[] { new SoundEffectInstance.ClipType { clips = new[] { clip, new AudioClip() } } } };
		}

		[Fact]
		public void InsertMapsAppendsNewMapsIndexedByPosition()
		{
			MapAsset[] own = TABSLib.m_orderedMapAssets;
			MapAsset plains = NewMap("Test Plains", 1);
			MapAsset hills = NewMap("Test Hills", 2);

			// The null, the repeated plains and the other map that has plains' GUID are all
			// skipped, so only two maps are added, each indexed by its position after the game's
			// own.
			UTIInsert.InsertMaps(TABSLib.landfallContentDatabase, new[] { plains, null, hills, plains, NewMap("Same GUID", 1) });

			Assert.Equal(own.Concat(new[] { plains, hills }), TABSLib.m_orderedMapAssets);
			Assert.Equal(own.Length, TABSLib.m_mapAssetIndexLookup[plains.Entity.GUID]);
			Assert.Equal(own.Length + 1, TABSLib.m_mapAssetIndexLookup[hills.Entity.GUID]);
		}

		private static MapAsset NewMap(string name, int id)
		{
			MapAsset map = ScriptableObject.CreateInstance<MapAsset>();
			map.MapName = name;
			map.Entity.GUID = new DatabaseID(81, id);
			return map;
		}

		[Fact]
		public void PrimitivesComeWithOrWithoutAColliderAndShareOneMeshPerType()
		{
			GameObject solid = PrimitiveHelper.CreatePrimitive(PrimitiveType.Cube, true);
			Assert.NotNull(solid.GetComponent<Collider>());
			Assert.Equal("Cube", solid.GetComponent<MeshFilter>().sharedMesh.name);

			GameObject bare = PrimitiveHelper.CreatePrimitive(PrimitiveType.Sphere, false);
			Mesh mesh = bare.GetComponent<MeshFilter>().sharedMesh;
			Assert.Null(bare.GetComponent<Collider>());
			Assert.NotNull(bare.GetComponent<MeshRenderer>());
			Assert.Equal("Sphere", mesh.name);
			// The mesh must still be live, since the Object bool conversion is false once an
			// object is destroyed, and every sphere must get this same instance.
			Assert.True(mesh);
			Assert.Same(mesh, PrimitiveHelper.CreatePrimitive(PrimitiveType.Sphere, false).GetComponent<MeshFilter>().sharedMesh);
		}

		[Fact]
		public void SetTagLeavesExactlyOneCategoryTag()
		{
			GameObject item = new GameObject("Tagged Item");
			GameObject model = new GameObject("Model");
			model.transform.parent = item.transform;
			CharacterItem characterItem = model.AddComponent<WeaponItem>();
			characterItem.tags.Add(new CharacterItem.Tag { tagType = CharacterItem.TagType.Category, value = "Old" });
			characterItem.tags.Add(new CharacterItem.Tag { tagType = CharacterItem.TagType.Category, value = "Older" });

			// Both old category tags on the child are replaced by one; an object without a
			// CharacterItem comes back as it was.
			Assert.Same(item, ICat.SetTag(item, "Swords"));
			CharacterItem.Tag tag = Assert.Single(characterItem.tags);
			Assert.Equal(CharacterItem.TagType.Category, tag.tagType);
			Assert.Equal("Swords", tag.value);

			GameObject plain = new GameObject("Untagged");
			Assert.Same(plain, ICat.SetTag(plain, "Swords"));
		}

		[Fact]
		public void ObjectHelpersReachFieldsComponentsArraysAndFlags()
		{
			Faction faction = ScriptableObject.CreateInstance<Faction>();
			Assert.Same(faction, faction.ForceSetField("m_isSecret", true));
			Assert.Equal(true, faction.ForceGetField("m_isSecret"));
			// A missing field is ignored on write and reads as null.
			Assert.Same(faction, faction.ForceSetField("m_missing", true));
			Assert.Null(faction.ForceGetField("m_missing"));

			GameObject root = new GameObject("Root");
			GameObject hidden = new GameObject("Hidden");
			GameObject deeper = new GameObject("Deeper");
			hidden.transform.parent = root.transform;
			deeper.transform.parent = hidden.transform;
			hidden.SetActive(false);
			MeshRenderer renderer = deeper.AddComponent<MeshRenderer>();
			// The renderer is found though it sits under an inactive object; a type not present is
			// added to the root itself.
			Assert.Same(renderer, UTITech.CatchOrAddComponent(typeof(MeshRenderer), root));
			Component added = UTITech.CatchOrAddComponent(typeof(MeshFilter), root);
			Assert.Same(root, added.gameObject);

			int[] source = { 1, 2 };
			// AddItem returns a new array and leaves the source as it was.
			Assert.Equal(new[] { 1, 2, 3 }, source.AddItem(3));
			Assert.Equal(new[] { 1, 2 }, source);

			root.transform.ApplyFlagsChildren(HideFlags.HideAndDontSave);
			Assert.All(new[] { root, hidden, deeper }, gameObject => Assert.Equal(HideFlags.HideAndDontSave, gameObject.hideFlags));
		}

		[Fact]
		public void AssetIDsAreTakenPerKindAndClonedBlueprintsEnterTheTables()
		{
			var tables = new Dictionary<AssetType, IDictionary>
			{
				{ AssetType.Prop, TABSLib.m_characterProps },
				{ AssetType.UnitBase, TABSLib.m_unitBases },
				{ AssetType.Faction, TABSLib.m_factions },
				{ AssetType.Ability, TABSLib.m_combatMoves },
				{ AssetType.Weapon, TABSLib.m_weapons },
				{ AssetType.Projectile, TABSLib.m_projectiles }
			};
			DatabaseID everyKind = new DatabaseID(79, 1);
			TABSLib.m_nonStreamableAssets[everyKind] = new GameObject("Taken");
			// (79, 1) is held only in m_nonStreamableAssets, yet it counts as taken for every
			// kind, so the search gives 2.
			Assert.Equal(2, UTITech.GetFreeAssetID(AssetType.Weapon, 0, 79));

			foreach (AssetType kind in tables.Keys)
			{
				// A different number per kind; an entry in one kind's table is expected to occupy
				// the ID for that kind alone.
				DatabaseID id = new DatabaseID(79, 10 + (int)kind);
				Assert.True(UTITech.IsAssetIDOccupied(kind, everyKind));
				tables[kind][id] = kind == AssetType.Faction ? (object)ScriptableObject.CreateInstance<Faction>() : new GameObject("Taken");
				try
				{
					foreach (AssetType other in tables.Keys)
						Assert.Equal(other == kind, UTITech.IsAssetIDOccupied(other, id));
				}
				finally
				{
					tables[kind].Remove(id);
				}
			}

			UnitBlueprint source = ScriptableObject.CreateInstance<UnitBlueprint>();
			source.Entity.GUID = new DatabaseID(79, 99);
			source.Entity.Name = "Source";
			Sprite icon = new Sprite();
			DatabaseID cloneID = new DatabaseID(79, 100);
			UnitBlueprint clone = UTITech.CloneBlueprint("Clone", source, cloneID, icon);
			// A second clone under the same ID: the unit blueprint table is expected to keep the
			// first clone, while m_nonStreamableAssets holds the latest.
			UnitBlueprint again = UTITech.CloneBlueprint("Again", source, cloneID);

			Assert.Equal(cloneID, clone.Entity.GUID);
			Assert.Equal("Clone", clone.Entity.Name);
			Assert.Equal("Clone", clone.name);
			Assert.Same(icon, clone.Entity.SpriteIcon);
			// The source's entity is unchanged, so the clone wrote into its own copy of it.
			Assert.Equal(new DatabaseID(79, 99), source.Entity.GUID);
			Assert.Equal("Source", source.Entity.Name);
			Assert.Same(clone, TABSLib.m_unitBlueprints[cloneID]);
			Assert.Same(again, TABSLib.m_nonStreamableAssets[cloneID]);
		}
	}
}
