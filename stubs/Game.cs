// Stand-in for the game's own code (Landfall.TABS, DM and its global sound classes): not the game,
// only the members that the plug-in calls, with the game's content database, sound player and
// music handler there from the start, as the game has them when it loads mods.
using System;
using System.Collections.Generic;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.Workshop;
using UnityEngine;
using UnityEngine.Audio;

namespace Landfall.TABS
{
	public struct DatabaseID
	{
		private static readonly System.Random Random = new System.Random();

		private readonly int modID;
		private readonly int id;

		public DatabaseID(int modId, int id)
		{
			modID = modId;
			this.id = id;
		}

		public DatabaseID(int id) : this(0, id)
		{
		}

		public static DatabaseID NewID()
		{
			return new DatabaseID(Random.Next(1, int.MaxValue));
		}

		public override string ToString()
		{
			return $"{modID}:{id}";
		}
	}

	public class DatabaseEntity
	{
		public readonly WorkshopContentType ContentType;
		public DatabaseID GUID;
		public string Name;
		public Sprite SpriteIcon;

		public DatabaseEntity(WorkshopContentType contentType)
		{
			ContentType = contentType;
		}

		/// <summary>
		/// The game loads icons in the background; here the icon is at hand, so the callback runs
		/// at once.
		/// </summary>
		public void GetSpriteIconAsync(Action<Sprite> callback)
		{
			callback(SpriteIcon);
		}
	}

	public interface IDatabaseEntity
	{
		DatabaseEntity Entity { get; }
	}

	public class Faction : ScriptableObject
	{
		private DatabaseEntity m_entity;
		public bool m_displayFaction;
		public int index;
		public Color m_FactionColor;
		public UnitBlueprint[] Units;
		private bool m_isSecret;
		private bool m_lockSecrets;

		public DatabaseEntity Entity => m_entity;

		public void Init()
		{
			m_entity = new DatabaseEntity(WorkshopContentType.Faction);
		}
	}

	public class UnitBlueprint : ScriptableObject
	{
		private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.Unit);
		public uint forceCost;
		public GameObject RightWeapon;
		public GameObject UnitBase;
		public List<IMovementComponent> MovementComponents;
		public EnemyLeastWeightTargeting TargetingComponent;
		public float maxSizeRandom;
		public float minSizeRandom;
		public float health;
		public float sizeMultiplier;
		public GameObject[] m_props;

		public DatabaseEntity Entity => m_entity;
	}

	public class CharacterItem : MonoBehaviour, IDatabaseEntity
	{
		public enum TagType
		{
			Category
		}

		public enum UnitBaseRestrictions
		{
			None
		}

		public class Tag
		{
			public TagType tagType;
			public string value;
		}

		private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.Item);
		private bool m_showInEditor;
		public List<Tag> tags = new List<Tag>();

		public DatabaseEntity Entity => m_entity;
	}

	public class PropItem : CharacterItem
	{
	}

	public class WeaponItem : CharacterItem
	{
	}

	public class SpecialAbility : CharacterItem
	{
	}

	public class Unit : MonoBehaviour, IDatabaseEntity
	{
		private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.Unit);

		public DatabaseEntity Entity => m_entity;
	}

	public class ProjectileEntity : MonoBehaviour, IDatabaseEntity
	{
		private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.Projectile);

		public DatabaseEntity Entity => m_entity;
	}

	public class MapAsset : ScriptableObject
	{
		private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.Map);
		public string MapName;

		public DatabaseEntity Entity => m_entity;
	}

	public class TABSCampaignAsset : ScriptableObject
	{
	}

	public class TABSCampaignLevelAsset : ScriptableObject
	{
	}

	public class FactionIcon : ScriptableObject
	{
	}

	public class VoiceBundle : ScriptableObject
	{
	}

	public class TurningData : ScriptableObject
	{
	}
}

namespace Landfall.TABS.Workshop
{
	public enum WorkshopContentType
	{
		Unit,
		Faction,
		Item,
		Projectile,
		Map
	}
}

namespace Landfall.TABS.UnitEditor
{
	public class UnitEditorManager : MonoBehaviour
	{
		public class UnitBaseWrapper
		{
			public string BaseDisplayName;
			public UnitBlueprint UnitBaseBlueprint;
			public CharacterItem.UnitBaseRestrictions UnitBaseRestriction;
			public Sprite BaseIcon;
		}

		public UnitBaseWrapper[] UnitBases = new UnitBaseWrapper[0];
	}
}

namespace Landfall.TABS.AI.Components
{
	public interface IMovementComponent
	{
	}

	public class KeepPreferredDistance : IMovementComponent
	{
	}

	public class EnemyLeastWeightTargeting
	{
	}
}

// Namespaces that the plug-in imports without using any of their types.
namespace Landfall.TABS.AI.Components.Modifiers
{
	internal static class NamespaceMarker
	{
	}
}

namespace Landfall.TABS.AI.Components.Tags
{
	internal static class NamespaceMarker
	{
	}
}

namespace Landfall.TABS.AI.Components.RootMotion
{
	internal static class NamespaceMarker
	{
	}
}

namespace DM
{
	public class ContentDatabase
	{
		private static readonly ContentDatabase instance = new ContentDatabase();

		private readonly List<UnitBlueprint> m_userUnitBlueprints = new List<UnitBlueprint>();

		public static ContentDatabase Instance()
		{
			return instance;
		}

		public LandfallContentDatabase LandfallContentDatabase { get; } = new LandfallContentDatabase();

		public AssetLoader AssetLoader { get; } = new AssetLoader();

		public void AddUserUnitBlueprint(UnitBlueprint blueprint)
		{
			m_userUnitBlueprints.Add(blueprint);
		}
	}

	public class LandfallContentDatabase
	{
		private static readonly DatabaseID DefaultUnitID = new DatabaseID(-1, 1166250463);

		private Dictionary<DatabaseID, GameObject> m_weapons = new Dictionary<DatabaseID, GameObject>();
		private Dictionary<DatabaseID, GameObject> m_projectiles = new Dictionary<DatabaseID, GameObject>();
		private Dictionary<DatabaseID, GameObject> m_combatMoves = new Dictionary<DatabaseID, GameObject>();
		private Dictionary<DatabaseID, GameObject> m_characterProps = new Dictionary<DatabaseID, GameObject>();
		private Dictionary<DatabaseID, GameObject> m_unitBases = new Dictionary<DatabaseID, GameObject>();
		private MapAsset[] m_orderedMapAssets = new MapAsset[0];
		private Dictionary<DatabaseID, int> m_mapAssetIndexLookup = new Dictionary<DatabaseID, int>();
		private Dictionary<DatabaseID, TABSCampaignLevelAsset> m_campaignLevels = new Dictionary<DatabaseID, TABSCampaignLevelAsset>();
		private Dictionary<DatabaseID, TABSCampaignAsset> m_campaigns = new Dictionary<DatabaseID, TABSCampaignAsset>();
		private Dictionary<DatabaseID, Faction> m_factions = new Dictionary<DatabaseID, Faction>();
		private Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints = new Dictionary<DatabaseID, UnitBlueprint>();
		private Dictionary<DatabaseID, TurningData> m_turningDatas = new Dictionary<DatabaseID, TurningData>();
		private List<DatabaseID> m_defaultHotbarFactionIds = new List<DatabaseID>();
		private List<DatabaseID> m_factionIconIds = new List<DatabaseID>();
		private List<int> m_mainMenuScenes = new List<int>();
		private Dictionary<DatabaseID, VoiceBundle> m_voiceBundles = new Dictionary<DatabaseID, VoiceBundle>();

		public LandfallContentDatabase()
		{
			// The game's own default unit, which new units and editor bases are cloned from.
			UnitBlueprint defaultUnit = ScriptableObject.CreateInstance<UnitBlueprint>();
			defaultUnit.name = defaultUnit.Entity.Name = "Default Unit";
			defaultUnit.Entity.GUID = DefaultUnitID;
			m_unitBlueprints.Add(DefaultUnitID, defaultUnit);
		}

		public UnitBlueprint GetUnitBlueprint(DatabaseID id)
		{
			return m_unitBlueprints.TryGetValue(id, out UnitBlueprint blueprint) ? blueprint : null;
		}
	}

	public class AssetLoader
	{
		private Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = new Dictionary<DatabaseID, UnityEngine.Object>();
	}
}

public static class ServiceLocator
{
	// The game registers its services at start-up; these are the ones the plug-in asks for.
	private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>
	{
		{ typeof(SoundPlayer), new SoundPlayer() },
		{ typeof(MusicHandler), new MusicHandler() }
	};

	public static T GetService<T>()
	{
		return (T)Services[typeof(T)];
	}
}

public class SoundPlayer
{
	public SoundBank soundBank = new SoundBank
	{
		Categories = new[]
		{
			new SoundBankCategory
			{
				categoryName = "Game",
				categoryMixerGroup = new AudioMixerGroup { name = "Effects" },
				soundEffects = new SoundEffectInstance[0]
			}
		}
	};
}

public class MusicHandler
{
	public SoundBank bank = new SoundBank { Categories = new SoundBankCategory[0] };
	public Dictionary<string, SongInstance> m_songs = new Dictionary<string, SongInstance>();
}

public class SoundBank
{
	public SoundBankCategory[] Categories;
}

public class SoundBankCategory
{
	public string categoryName;
	public AudioMixerGroup categoryMixerGroup;
	public SoundEffectInstance[] soundEffects;
}

public class SoundEffectInstance
{
	public class ClipType
	{
		public AudioClip[] clips;
	}

	public string soundRef;
	public ClipType[] clipTypes;
}

public class SongInstance
{
	public AudioClip clip;
	public SoundEffectInstance soundEffectInstance;
	public string songRef;
}
