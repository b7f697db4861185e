/*
 * Exposes the game's content database and asset loader through static members, reading and
 * replacing their non-public fields by reflection so other code can inspect or extend tables of
 * weapons, projectiles, units, factions, maps, campaigns and the like. Every property resolves
 * ContentDatabase.Instance() and looks up its field again on each access, so nothing is cached and
 * reads follow the current instance. The public lists at the top are plain static collections that
 * this class only creates.
 */
using DM;
using Landfall.TABS;
using Landfall.TABS.Workshop;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace DirectEmbedNest.Libraries
{
    public static class TABSLib
    {
		/// <summary>
		/// Plain static lists created empty at type load; this class never fills or reads them, so
		/// their contents come entirely from callers.
		/// </summary>
		public static List<UnitBlueprint> Units = new List<UnitBlueprint>();
		public static List<Faction> Factions = new List<Faction>();
		public static List<GameObject> UnitBases = new List<GameObject>();
		public static List<GameObject> CombatMoves = new List<GameObject>();
		public static List<GameObject> CharacterProps = new List<GameObject>();
		public static List<GameObject> Weapons = new List<GameObject>();
		public static List<GameObject> Projectiles = new List<GameObject>();
		public static List<TurningData> TurningDatas = new List<TurningData>();
		public static List<MapAsset> Maps = new List<MapAsset>();
		public static List<TABSCampaignAsset> Campaigns = new List<TABSCampaignAsset>();
		public static List<TABSCampaignLevelAsset> CampaignLevels = new List<TABSCampaignLevelAsset>();
		/// <summary>
		/// Has no initializer, unlike its neighbours, so it is null until assigned and must be
		/// checked before use.
		/// </summary>
		public static List<FactionIcon> FactionIcons;
		public static List<VoiceBundle> VoiceBundles = new List<VoiceBundle>();

		/// <summary>
		/// Resolved through ContentDatabase.Instance() on each access rather than stored, so it
		/// follows the current singleton; every reflective property below reads through it.
		/// </summary>
		public static LandfallContentDatabase landfallContentDatabase => ContentDatabase.Instance().LandfallContentDatabase;

		/// <summary>
		/// The getter returns the database's own dictionary object, not a copy, so adding entries
		/// edits the weapon table in place, while the setter replaces the whole field. If no field
		/// of that name exists, GetField returns null and either accessor throws
		/// NullReferenceException.
		/// </summary>
		public static Dictionary<DatabaseID, GameObject> m_weapons
		{
			get
			{
				// NonPublic | Instance is needed to reach a private instance field; the cast
				// throws InvalidCastException if the field holds some other type.
				return (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_weapons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_weapons", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// Same pattern as m_weapons, for the projectile table; the field lookup is repeated on
		/// every get and set since nothing is cached.
		/// </summary>
		public static Dictionary<DatabaseID, GameObject> m_projectiles
		{
			get
			{
				return (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_projectiles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_projectiles", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// Combat moves share the GameObject-valued layout of weapons and projectiles, so the same
		/// DatabaseID-keyed handling applies.
		/// </summary>
		public static Dictionary<DatabaseID, GameObject> m_combatMoves
		{
			get
			{
				return (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_combatMoves", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_combatMoves", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		public static Dictionary<DatabaseID, GameObject> m_characterProps
		{
			get
			{
				return (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_characterProps", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_characterProps", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// DENLib.IsDatabaseReady reads this and m_nonStreamableAssets; a failed lookup here
		/// reaches it as an exception and is reported there as not ready.
		/// </summary>
		public static Dictionary<DatabaseID, GameObject> m_unitBases
		{
			get
			{
				return (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_unitBases", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_unitBases", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// Re-read from the singleton on each use, like landfallContentDatabase.
		/// </summary>
		public static AssetLoader AssetLoader => ContentDatabase.Instance().AssetLoader;

		/// <summary>
		/// Reflects on AssetLoader rather than LandfallContentDatabase, and its values are
		/// UnityEngine.Object, so any asset type can be stored; getter and setter each re-read
		/// AssetLoader.
		/// </summary>
		public static Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets
		{
			get
			{
				return (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AssetLoader);
			}
			set
			{
				typeof(AssetLoader).GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(AssetLoader, value);
			}
		}
		/// <summary>
		/// An array, so it cannot grow in place: adding a map means building a new array and
		/// assigning it through the setter. Nothing here links it to m_mapAssetIndexLookup; each
		/// field is read and written independently.
		/// </summary>
		public static MapAsset[] m_orderedMapAssets
		{
			get
			{
				return (MapAsset[])typeof(LandfallContentDatabase).GetField("m_orderedMapAssets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_orderedMapAssets", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// Values are ints keyed by DatabaseID, not asset references as in most tables here.
		/// </summary>
		public static Dictionary<DatabaseID, int> m_mapAssetIndexLookup
		{
			get
			{
				return (Dictionary<DatabaseID, int>)typeof(LandfallContentDatabase).GetField("m_mapAssetIndexLookup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_mapAssetIndexLookup", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// Campaign levels and campaigns sit in separate dictionaries; this class adds nothing that
		/// ties a level to its campaign.
		/// </summary>
		public static Dictionary<DatabaseID, TABSCampaignLevelAsset> m_campaignLevels
		{
			get
			{
				return (Dictionary<DatabaseID, TABSCampaignLevelAsset>)typeof(LandfallContentDatabase).GetField("m_campaignLevels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_campaignLevels", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		public static Dictionary<DatabaseID, TABSCampaignAsset> m_campaigns
		{
			get
			{
				return (Dictionary<DatabaseID, TABSCampaignAsset>)typeof(LandfallContentDatabase).GetField("m_campaigns", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_campaigns", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// Returned by reference like the rest, so removing a faction here removes it from the
		/// database's own table.
		/// </summary>
		public static Dictionary<DatabaseID, Faction> m_factions
		{
			get
			{
				return (Dictionary<DatabaseID, Faction>)typeof(LandfallContentDatabase).GetField("m_factions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_factions", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// Keyed by DatabaseID; DENLib.Blueprints is a separate, string-keyed registry and nothing
		/// here keeps the two in step.
		/// </summary>
		public static Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints
		{
			get
			{
				return (Dictionary<DatabaseID, UnitBlueprint>)typeof(LandfallContentDatabase).GetField("m_unitBlueprints", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_unitBlueprints", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		public static Dictionary<DatabaseID, TurningData> m_turningDatas
		{
			get
			{
				return (Dictionary<DatabaseID, TurningData>)typeof(LandfallContentDatabase).GetField("m_turningDatas", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_turningDatas", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// A list rather than a dictionary, so order and any duplicate IDs are kept as stored.
		/// </summary>
		public static List<DatabaseID> m_defaultHotbarFactionIds
		{
			get
			{
				return (List<DatabaseID>)typeof(LandfallContentDatabase).GetField("m_defaultHotbarFactionIds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_defaultHotbarFactionIds", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// Also a plain ID list; the static FactionIcons list above is a separate field and is not
		/// filled from this one.
		/// </summary>
		public static List<DatabaseID> m_factionIconIds
		{
			get
			{
				return (List<DatabaseID>)typeof(LandfallContentDatabase).GetField("m_factionIconIds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_factionIconIds", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// Holds bare ints rather than DatabaseIDs.
		/// </summary>
		public static List<int> m_mainMenuScenes
		{
			get
			{
				return (List<int>)typeof(LandfallContentDatabase).GetField("m_mainMenuScenes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_mainMenuScenes", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
		/// <summary>
		/// Like the other reflected tables, throws if the field cannot be found or the database
		/// instance is missing.
		/// </summary>
		public static Dictionary<DatabaseID, VoiceBundle> m_voiceBundles
		{
			get
			{
				return (Dictionary<DatabaseID, VoiceBundle>)typeof(LandfallContentDatabase).GetField("m_voiceBundles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(landfallContentDatabase);
			}
			set
			{
				typeof(LandfallContentDatabase).GetField("m_voiceBundles", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landfallContentDatabase, value);
			}
		}
	}
}
