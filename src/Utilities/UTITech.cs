/*
 * Shared helpers behind object and unit registration: reflection access to private fields, array
 * and hierarchy helpers, asset ID allocation, and a name-to-ID registry for units that persists
 * across sessions. An asset ID is checked first against the non-streamable table and then against
 * the table for its type, and a free ID is found by counting upward. Unit IDs are kept in a
 * tab-separated file in the BepInEx config directory. The file is loaded once on first use and
 * rewritten whenever an ID is assigned or moved, so a unit keeps its number across sessions.
 * Registered objects live under a hidden, inactive pool root that is created on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.AI.Components.RootMotion;
using Landfall.TABS.AI.Components.Tags;
using DirectEmbedNest.Libraries;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.Workshop;
using UnityEngine;

namespace DirectEmbedNest.Utilities
{
    public static class UTITech
    {
        public static class PrimitiveHelper
        {
            /// <summary>
            /// With a collider this uses Unity's own primitive. Without one, it builds a bare
            /// object with just a mesh filter and a renderer that share the cached mesh.
            /// </summary>
            public static GameObject CreatePrimitive(PrimitiveType type, bool withCollider)
            {
                if (withCollider)
                    return GameObject.CreatePrimitive(type);

                GameObject primitive = new GameObject(type.ToString());
                primitive.AddComponent<MeshFilter>().sharedMesh = GetPrimitiveMesh(type);
                primitive.AddComponent<MeshRenderer>();
                return primitive;
            }

            /// <summary>
            /// Fills the cache on the first request for each primitive type.
            /// </summary>
            public static Mesh GetPrimitiveMesh(PrimitiveType type)
            {
                if (!primitiveMeshes.TryGetValue(type, out Mesh mesh))
                    mesh = CreatePrimitiveMesh(type);

                return mesh;
            }

            private static Mesh CreatePrimitiveMesh(PrimitiveType type)
            {
                // A temporary primitive is created only to take its shared mesh. It is then
                // destroyed, and the mesh is stored in primitiveMeshes.
                GameObject source = GameObject.CreatePrimitive(type);
                Mesh mesh = source.GetComponent<MeshFilter>().sharedMesh;
                UnityEngine.Object.Destroy(source);

                primitiveMeshes[type] = mesh;
                return mesh;
            }
        }

        public static class ICat
        {
            /// <summary>
            /// Replaces the item's whole tag list with a single Category tag. Any exception is
            /// logged, and the item is still returned.
            /// </summary>
            public static GameObject SetTag(GameObject item, string categoryName)
            {
                try
                {
                    // Without the includeInactive argument, this search skips inactive children,
                    // so it finds nothing on an object that is inactive in the hierarchy.
                    CharacterItem characterItem = item.GetComponentInChildren<CharacterItem>();
                    if (characterItem)
                    {
                        characterItem.tags = new List<CharacterItem.Tag>
                        {
                            new CharacterItem.Tag
                            {
                                tagType = CharacterItem.TagType.Category,
                                value = categoryName
                            }
                        };
                    }
                }
                catch (Exception ex)
                {
                    Loader.LogError(ex.ToString());
                }

                return item;
            }
        }

        private static readonly Dictionary<PrimitiveType, Mesh> primitiveMeshes = new Dictionary<PrimitiveType, Mesh>();

        /// <summary>
        /// Lets the reflection helpers reach public and private fields, both instance and static.
        /// </summary>
        private static readonly BindingFlags AllFlags =
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly FieldInfo MapAssetsField =
            typeof(DM.LandfallContentDatabase)
                .GetField("m_orderedMapAssets", BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly FieldInfo MapIndexField =
            typeof(DM.LandfallContentDatabase)
                .GetField("m_mapAssetIndexLookup", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Looks the field up on the static type T rather than the runtime type. Returns null when
        /// no field of that name is found.
        /// </summary>
        public static object ForceGetField<T>(this T self, string name) where T : class
        {
            FieldInfo info = typeof(T).GetField(name, AllFlags);
            return info == null ? null : info.GetValue(self);
        }

        /// <summary>
        /// Does nothing when the field is not found, and returns self so calls can be chained.
        /// </summary>
        public static T ForceSetField<T>(this T self, string name, object value) where T : class
        {
            FieldInfo info = typeof(T).GetField(name, AllFlags);
            if (info != null)
                info.SetValue(self, value);

            return self;
        }

        /// <summary>
        /// Searches the object and its children, including inactive ones, and adds the component to
        /// the root object only when none is found.
        /// </summary>
        public static Component CatchOrAddComponent(Type typeToSeek, GameObject obj)
        {
            if (!obj)
                return null;

            Component component = obj.GetComponentInChildren(typeToSeek, true);
            return component == null ? obj.AddComponent(typeToSeek) : component;
        }

        /// <summary>
        /// Returns a one-element array for null input. Array.Resize makes a new array, so callers
        /// must keep the returned array.
        /// </summary>
        public static T[] AddItem<T>(this T[] source, T newValue)
        {
            if (source == null)
                return new[] { newValue };

            Array.Resize(ref source, source.Length + 1);
            source[source.Length - 1] = newValue;
            return source;
        }

        /// <summary>
        /// Sets the flag on this object and, by recursion, on every descendant; a destroyed or null
        /// transform is returned unchanged.
        /// </summary>
        public static Transform ApplyFlagsChildren(this Transform transform, HideFlags flag = HideFlags.DontSave)
        {
            if (!transform)
                return transform;

            transform.gameObject.SetObjectFlag(flag);
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).ApplyFlagsChildren(flag);

            return transform;
        }

        public static T SetObjectFlag<T>(this T obj, HideFlags flags = HideFlags.DontSave) where T : UnityEngine.Object
        {
            if (obj)
                obj.hideFlags = flags;

            return obj;
        }

        /// <summary>
        /// TryClassify never yields Faction; that value is only used for ID searches, as in
        /// CreateFaction.
        /// </summary>
        public enum AssetType
        {
            Prop,
            UnitBase,
            Faction,
            Ability,
            Weapon,
            Projectile
        }

        /// <summary>
        /// An ID in the non-streamable table counts as taken for every type. Beyond that, only the
        /// table for the given type is checked.
        /// </summary>
        public static bool IsAssetIDOccupied(AssetType type, DatabaseID id)
        {
            Dictionary<DatabaseID, UnityEngine.Object> nonStreamable = TABSLib.m_nonStreamableAssets;
            if (nonStreamable != null && nonStreamable.ContainsKey(id))
                return true;

            switch (type)
            {
                case AssetType.Prop: return TABSLib.m_characterProps.ContainsKey(id);
                case AssetType.UnitBase: return TABSLib.m_unitBases.ContainsKey(id);
                case AssetType.Faction: return TABSLib.m_factions.ContainsKey(id);
                case AssetType.Ability: return TABSLib.m_combatMoves.ContainsKey(id);
                case AssetType.Weapon: return TABSLib.m_weapons.ContainsKey(id);
                case AssetType.Projectile: return TABSLib.m_projectiles.ContainsKey(id);
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Counts upward from startId, with values below 1 raised to 1; for example, startId 0 with
        /// IDs 1 and 2 taken returns 3.
        /// </summary>
        public static int GetFreeAssetID(AssetType type, int startId = 1, int modId = 0)
        {
            int id = Math.Max(1, startId);
            while (IsAssetIDOccupied(type, new DatabaseID(modId, id)))
                id++;

            Loader.Log($"Found free ID for {type}: {id}");
            return id;
        }

        private const string UnitIDFileName = "Direct_Embed_NestUnitIDs.cfg";

        /// <summary>
        /// Maps each unit name to its saved ID, with names compared case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, int> PersistentUnitIDs = new Dictionary<string, int>(StringComparer.Ordinal);

        /// <summary>
        /// Set before the file is read, so a load that fails is not retried, and any entries read
        /// before the failure stay.
        /// </summary>
        private static bool unitIDsLoaded;

        /// <summary>
        /// Reverses FormatUnitName for names read back from the registry file. One pass from left
        /// to right, so an escaped backslash is never read as the start of another escape.
        /// </summary>
        public static string FormatUnescapeUnitName(string value)
        {
            // The match is made from left to right, so a backslash, a backslash and n come back as
            // a backslash followed by the letter n, not as a newline.
            return Regex.Replace(value, @"\\[\\nrt]", match =>
                match.Value[1] == 'n' ? "\n" : match.Value[1] == 'r' ? "\r" : match.Value[1] == 't' ? "\t" : "\\");
        }

        /// <summary>
        /// Backslashes are doubled first so the escapes added afterwards are not doubled again.
        /// After escaping, a name holds no raw tab or line break, which would break the one-line,
        /// tab-separated file format; a tab becomes backslash-t.
        /// </summary>
        public static string FormatUnitName(string value)
        {
            return value
                .Replace("\\", "\\\\")
                .Replace("\t", "\\t")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n");
        }

        /// <summary>
        /// A classified type counts up from the requested ID, or from 1 when 0 is requested. For
        /// example, request 5 with weapon IDs 5 and 6 taken gives 7 and logs a warning. Other types
        /// keep the requested ID when it is free in the non-streamable table, or else get random
        /// IDs until one is free.
        /// </summary>
        internal static DatabaseID ResolveAssetID(AssetType type, bool classified, int modId, int requestedId, string name)
        {
            if (classified)
            {
                int seed = requestedId != 0 ? requestedId : 1;
                int resolved = GetFreeAssetID(type, seed, modId);
                if (requestedId != 0 && resolved != requestedId)
                    Loader.LogWarning($"ID {requestedId} is already taken. '{name}' was assigned ID {resolved} instead.");
                return new DatabaseID(modId, resolved);
            }

            if (requestedId != 0)
            {
                DatabaseID candidate = new DatabaseID(modId, requestedId);
                if (!IsNonStreamableOccupied(candidate))
                    return candidate;
                Loader.LogWarning($"ID {requestedId} is already taken. '{name}' will get a generated ID.");
            }

            DatabaseID generated = DatabaseID.NewID();
            while (IsNonStreamableOccupied(generated))
                generated = DatabaseID.NewID();
            return generated;
        }

        /// <summary>
        /// Treats a missing table as having no IDs taken.
        /// </summary>
        private static bool IsNonStreamableOccupied(DatabaseID id)
        {
            return TABSLib.m_nonStreamableAssets != null && TABSLib.m_nonStreamableAssets.ContainsKey(id);
        }

        /// <summary>
        /// The checks run in this order, and the first match wins. An unmatched entity returns
        /// false with Prop as a placeholder that callers ignore.
        /// </summary>
        internal static bool TryClassify(object entity, out AssetType type)
        {
            if (entity is SpecialAbility)
            {
                type = AssetType.Ability;
                return true;
            }

            if (entity is PropItem)
            {
                type = AssetType.Prop;
                return true;
            }

            if (entity is Unit)
            {
                type = AssetType.UnitBase;
                return true;
            }

            if (entity is WeaponItem)
            {
                type = AssetType.Weapon;
                return true;
            }

            if (entity is ProjectileEntity)
            {
                type = AssetType.Projectile;
                return true;
            }

            type = AssetType.Prop;
            return false;
        }

        /// <summary>
        /// Registers the copy under id only when id is not already in the blueprint table, but the
        /// copy is always stored in the non-streamable table and returned.
        /// </summary>
        public static UnitBlueprint CloneBlueprint(string name, UnitBlueprint source, DatabaseID id, Sprite icon = null)
        {
            UnitBlueprint blueprint = UnityEngine.Object.Instantiate(source);
            blueprint.Entity.GUID = id;
            blueprint.Entity.Name = name;
            blueprint.name = name;

            if (icon != null)
                blueprint.Entity.SpriteIcon = icon;

            Dictionary<DatabaseID, UnitBlueprint> blueprints = TABSLib.m_unitBlueprints;
            if (!blueprints.ContainsKey(id))
                blueprints.Add(id, blueprint);

            TABSLib.m_nonStreamableAssets[id] = blueprint;
            return blueprint;
        }

        /// <summary>
        /// Uses the same fixed template as CreateUnit. When that template is missing, the base gets
        /// no entry in the unit creator, and only a warning is logged.
        /// </summary>
        internal static void AddEditorBase(string displayName, GameObject unitBase, Sprite icon)
        {
            UnitBlueprint template = TABSLib.landfallContentDatabase.GetUnitBlueprint(new DatabaseID(-1, 1166250463));

            if (!template)
            {
                Loader.LogWarning($"Template blueprint missing; '{displayName}' will not show in the unit creator.");
                return;
            }

            // The random ID keeps editor bases out of the persistent unit registry. Health, size
            // and cost are reset to fixed defaults.
            UnitBlueprint newBlueprint = CloneBlueprint(displayName, template, DatabaseID.NewID(), icon);
            newBlueprint.UnitBase = unitBase;
            newBlueprint.health = 100f;
            newBlueprint.sizeMultiplier = 1f;
            newBlueprint.forceCost = 100;
            Loader.EditorBases.Add(newBlueprint);
        }

        /// <summary>
        /// Scans all names in the registry, so an ID reserved under one name is blocked for every
        /// mod ID.
        /// </summary>
        private static bool IsPersistentIDReserved(int id)
        {
            foreach (KeyValuePair<string, int> entry in PersistentUnitIDs)
                if (entry.Value == id)
                    return true;

            return false;
        }

        private static string UnitIDFilePath => Path.Combine(BepInEx.Paths.ConfigPath, UnitIDFileName);

        /// <summary>
        /// On first use, creates a header-only file when none exists. It skips blank and # lines,
        /// as well as malformed lines, non-numeric IDs and IDs below 1. For a repeated name or a
        /// repeated ID, the first entry is kept.
        /// </summary>
        private static void EnsureUnitIDsLoaded()
        {
            if (unitIDsLoaded)
                return;

            unitIDsLoaded = true;

            try
            {
                if (!File.Exists(UnitIDFilePath))
                {
                    Loader.Log("No persistent unit ID file found. Creating a new registry.");
                    SaveUnitIDs();
                    return;
                }

                string[] lines = File.ReadAllLines(UnitIDFilePath);
                foreach (string line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                        continue;

                    int separatorIndex = line.IndexOf('\t');
                    // A separator at index 0 would mean an empty name, and -1 means the line has
                    // no tab. A separator at the end leaves no ID; a valid line looks like Knight,
                    // a tab, then 12.
                    if (separatorIndex <= 0 || separatorIndex >= line.Length - 1)
                    {
                        Loader.LogWarning($"Ignoring malformed registry line: {line}");
                        continue;
                    }

                    // Splitting at the first tab is safe because saved names have their tabs
                    // escaped.
                    string unitName = FormatUnescapeUnitName(line.Substring(0, separatorIndex));
                    string idText = line.Substring(separatorIndex + 1);

                    if (!int.TryParse(idText, out int id))
                    {
                        Loader.LogWarning($"Invalid ID in registry: {line}");
                        continue;
                    }

                    if (id < 1)
                    {
                        Loader.LogWarning($"Ignoring invalid ID {id} for unit '{unitName}'.");
                        continue;
                    }

                    if (PersistentUnitIDs.ContainsKey(unitName))
                    {
                        Loader.LogWarning($"Duplicate unit entry found for '{unitName}'. Keeping the first entry.");
                        continue;
                    }

                    if (IsPersistentIDReserved(id))
                    {
                        Loader.LogWarning($"Duplicate ID {id} found in registry. Ignoring entry for '{unitName}'.");
                        continue;
                    }

                    PersistentUnitIDs.Add(unitName, id);
                }

                Loader.Log($"Loaded {PersistentUnitIDs.Count} persistent unit IDs.");
            }
            catch (Exception ex)
            {
                Loader.LogError($"Failed to load persistent unit IDs: {ex}");
            }
        }

        /// <summary>
        /// Rewrites the whole file from the dictionary. The header lines start with # so the loader
        /// skips them, and errors are logged instead of thrown.
        /// </summary>
        private static void SaveUnitIDs()
        {
            try
            {
                if (!Directory.Exists(BepInEx.Paths.ConfigPath))
                    Directory.CreateDirectory(BepInEx.Paths.ConfigPath);

                List<string> lines = new List<string>
                {
                    "# Direct_Embed_Nest persistent unit IDs",
                    "# Unit Name<TAB>ID"
                };

                foreach (KeyValuePair<string, int> entry in PersistentUnitIDs)
                    lines.Add($"{FormatUnitName(entry.Key)}\t{entry.Value}");

                File.WriteAllLines(UnitIDFilePath, lines.ToArray());
            }
            catch (Exception ex)
            {
                Loader.LogError($"Failed to save persistent unit IDs: {ex}");
            }
        }

        /// <summary>
        /// Skips any ID held by a loaded blueprint under this mod ID or reserved by any name in the
        /// registry; for example, start 1 with 1 reserved and 2 loaded gives 3.
        /// </summary>
        private static int FindFreePersistentUnitID(int modId, int startId)
        {
            int id = Math.Max(1, startId);

            while (Units.ContainsKey(new DatabaseID(modId, id)) || IsPersistentIDReserved(id))
            {
                Loader.LogWarning($"Unit ID {id} is unavailable. Trying {id + 1}...");
                id++;
            }

            Loader.Log($"Found free persistent unit ID: {id}");
            return id;
        }

        /// <summary>
        /// Looks up a saved ID only; it never assigns or saves one.
        /// </summary>
        public static bool TryGetPersistentUnitID(string unitName, out int id)
        {
            EnsureUnitIDsLoaded();
            return PersistentUnitIDs.TryGetValue(unitName, out id);
        }

        /// <summary>
        /// A new name gets the next free ID, which is saved at once. A saved ID is reused when no
        /// loaded unit holds it or when the unit holding it has this same name. Otherwise a new ID
        /// is searched for from startId, and the change is saved.
        /// </summary>
        public static int GetPersistentUnitID(string unitName, int modId, int startId = 1)
        {
            EnsureUnitIDsLoaded();

            if (string.IsNullOrEmpty(unitName))
                throw new ArgumentException("Unit name cannot be null or empty.", nameof(unitName));

            if (!PersistentUnitIDs.TryGetValue(unitName, out int savedId))
            {
                savedId = FindFreePersistentUnitID(modId, startId);
                PersistentUnitIDs.Add(unitName, savedId);
                SaveUnitIDs();

                Loader.Log($"Assigned new persistent ID {savedId} to '{unitName}'.");
                return savedId;
            }

            DatabaseID databaseID = new DatabaseID(modId, savedId);

            if (!Units.TryGetValue(databaseID, out UnitBlueprint existingBlueprint))
            {
                Loader.Log($"Reusing saved ID {savedId} for unit '{unitName}'.");
                return savedId;
            }

            if (existingBlueprint != null &&
                existingBlueprint.Entity != null &&
                existingBlueprint.Entity.Name == unitName)
            {
                Loader.Log($"ID {savedId} already belongs to '{unitName}'. Reusing it.");
                return savedId;
            }

            Loader.LogWarning(
                $"Saved ID {savedId} for '{unitName}' is occupied by another unit. Searching for a new ID.");

            // The name's old ID is still in the registry at this point and is held by another
            // unit, so the search cannot choose it again.
            int replacementId = FindFreePersistentUnitID(modId, startId);
            PersistentUnitIDs[unitName] = replacementId;
            SaveUnitIDs();

            Loader.LogWarning(
                $"Unit '{unitName}' was moved from ID {savedId} to ID {replacementId}.");

            return replacementId;
        }

        /// <summary>
        /// Creates the shared blueprint table when it is null, so callers always get a dictionary.
        /// </summary>
        internal static Dictionary<DatabaseID, UnitBlueprint> Units
        {
            get
            {
                if (TABSLib.m_unitBlueprints == null)
                    TABSLib.m_unitBlueprints = new Dictionary<DatabaseID, UnitBlueprint>();

                return TABSLib.m_unitBlueprints;
            }
        }

        private static GameObject poolRoot;

        /// <summary>
        /// Created on first use as an inactive root with HideAndDontSave, so objects copied under
        /// it stay inactive and are neither shown nor saved. It is made again if it has been
        /// destroyed.
        /// </summary>
        internal static GameObject Pool
        {
            get
            {
                if (!poolRoot)
                {
                    poolRoot = new GameObject("DEN_ObjectPool");
                    poolRoot.hideFlags = HideFlags.HideAndDontSave;
                    poolRoot.SetActive(false);
                }

                return poolRoot;
            }
        }
    }
}
