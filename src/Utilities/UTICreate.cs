/*
 * Builds new factions, unit blueprints and prefab-based objects while the game runs, and registers
 * each one in the game's content database and in this mod's own library. CreateFaction finds a
 * free faction ID and adds the faction to the database's private faction table. CreateUnit copies
 * a fixed template blueprint and gives it a per-name ID from UTITech's persistent registry. It can
 * also append the unit to a faction before filing it in several tables. InitObject copies a prefab
 * into UTITech's hidden pool, classifies its database entity and files it in the matching asset
 * table; it refuses to run until DENLib reports the database ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.AI.Components.Tags;
using Landfall.TABS.Workshop;
using DirectEmbedNest.Libraries;
using UnityEngine;

namespace DirectEmbedNest.Utilities
{
    public class UTICreate
    {   
        /// <summary>
        /// Returns the new faction after adding it to the database. The id argument is only where
        /// the search starts, so the real ID can be higher, and the mod part of the ID is always 0.
        /// </summary>
        public static Faction CreateFaction(
            string name,
            Sprite icon,
            bool display,
            bool secret,
            Color color,
            int index,
            int id)
        {
            Faction faction = ScriptableObject.CreateInstance<Faction>();
            faction.Init();
            faction.m_displayFaction = display;
            // Counts upward from id over faction IDs with mod ID 0; for example, id 3 with (0,3)
            // already taken gives (0,4).
            faction.Entity.GUID = new DatabaseID(UTITech.GetFreeAssetID(UTITech.AssetType.Faction, id));

            faction.Entity.Name = name;
            faction.name = name;

            faction.index = index;
            faction.m_FactionColor = color;
            // Starts with an empty roster, so CreateUnit can copy it to a list and append.
            faction.Units = new UnitBlueprint[0];

            // Both private flags follow the single secret argument.
            faction.ForceSetField("m_isSecret", secret);
            faction.ForceSetField("m_lockSecrets", secret);
            faction.Entity.SpriteIcon = icon;

            Dictionary<DatabaseID, Faction> factions =
                (Dictionary<DatabaseID, Faction>)
                TABSLib.landfallContentDatabase.ForceGetField("m_factions");

            // Dictionary.Add throws if this GUID is already a key in the table.
            factions.Add(faction.Entity.GUID, faction);

            TABSLib.landfallContentDatabase.ForceSetField(
                "m_factions",
                factions);

            return faction;
        }

        /// <summary>
        /// Logs an error and returns null when the template blueprint is missing or the chosen ID
        /// is already in the unit table.
        /// </summary>
        public static UnitBlueprint CreateUnit(
            string name,
            int cost,
            int modId,
            int id,
            Faction faction,
            Sprite sprite)
        {
            // Every unit starts as a copy of the blueprint stored under this fixed ID, and it
            // reuses that blueprint's UnitBase unchanged.
            UnitBlueprint defaultBlueprint =
                TABSLib.landfallContentDatabase
                    .GetUnitBlueprint(
                        new DatabaseID(
                            -1,
                            1166250463));

            if (!defaultBlueprint)
            {
                Loader.LogError(
                    "Unable to create unit '" +
                    name +
                    "': Default unit blueprint template was not found.");

                return null;
            }

            UnitBlueprint newBlueprint =
                UnityEngine.Object.Instantiate(defaultBlueprint);

            // An id of 0 becomes a search start of 1. A name already in the registry keeps its
            // saved ID, so the same name gets the same number in each session.
            int unitId =
                UTITech.GetPersistentUnitID(
                    name,
                    modId,
                    id == 0 ? 1 : id);

            // A fresh entity replaces the copied one, so the clone does not carry the template's
            // GUID.
            DatabaseEntity entity =
                new DatabaseEntity(
                    WorkshopContentType.Unit)
                {
                    GUID = new DatabaseID(
                        modId,
                        unitId)
                };

            newBlueprint.ForceSetField(
                "m_entity",
                entity);

            newBlueprint.forceCost =
                (uint)cost;

            newBlueprint.name = name;
            // The template's weapon is cleared, and movement and targeting are replaced by the
            // fixed components set below.
            newBlueprint.RightWeapon = null;
            newBlueprint.UnitBase = defaultBlueprint.UnitBase;

            newBlueprint.MovementComponents =
                new List<IMovementComponent>
                {
                    new KeepPreferredDistance()
                };

            newBlueprint.TargetingComponent =
                new EnemyLeastWeightTargeting();

            // Random size stays within about 1% of normal, between 0.99 and 1.01.
            newBlueprint.maxSizeRandom = 1.01f;
            newBlueprint.minSizeRandom = 0.99f;
            newBlueprint.Entity.Name = name;
            newBlueprint.Entity.SpriteIcon = sprite;
            newBlueprint.m_props = new GameObject[1];

            Dictionary<
                DatabaseID,
                UnitBlueprint>
                blueprints =
                UTITech.Units;

            // This check comes after the ID is chosen. GetPersistentUnitID returns the saved ID
            // when a unit with this same name is already loaded under it, so a second CreateUnit
            // call with that name ends here and returns null.
            if (blueprints.ContainsKey(entity.GUID))
            {
                Loader.LogError(
                    $"Unit ID collision for '{name}'. ID: {unitId}");

                return null;
            }

            // A null faction leaves the unit without a faction. Otherwise the roster array is
            // rebuilt with the unit at the end.
            if (faction != null)
            {
                List<UnitBlueprint> factionUnits =
                    faction.Units != null
                        ? faction.Units.ToList()
                        : new List<UnitBlueprint>();

                factionUnits.Add(newBlueprint);
                faction.Units = factionUnits.ToArray();
            }

            // The order of registration is the mod library by name, the user blueprints, and then
            // the shared ID table, which is written back into the database field.
            DENLib.AddBlueprint(
                name,
                newBlueprint);

            DM.ContentDatabase.Instance()
                .AddUserUnitBlueprint(newBlueprint);

            blueprints.Add(
                entity.GUID,
                newBlueprint);

            TABSLib.landfallContentDatabase.ForceSetField(
                "m_unitBlueprints",
                blueprints);

            Loader.Log(
                $"Created '{name}' with persistent ID {unitId}");

            return newBlueprint;
        }

        /// <summary>
        /// Returns the object already in the library under this name when there is one. Returns
        /// null for a null obj, an empty name or a database that is not ready.
        /// </summary>
        public static GameObject InitObject(
            string name,
            GameObject obj,
            Sprite icon,
            string modName,
            int modId,
            int id)
        {
            if (obj == null || string.IsNullOrEmpty(name))
                return null;

            GameObject existing = DENLib.GetObject(name);
            if (existing)
                return existing;

            if (!DENLib.IsDatabaseReady())
            {
                Loader.LogError(
                    $"Cannot register '{name}': content database is not ready yet. Wait for DENLib.OnReady.");
                return null;
            }

            // The copy is placed under the inactive pool root, so it stays inactive in the
            // hierarchy, and DontSave is set on it and on every child.
            GameObject instance = UnityEngine.Object.Instantiate(obj, UTITech.Pool.transform);
            instance.transform.ApplyFlagsChildren();
            instance.name = $"{modName}:{name}";
            
            // The search includes inactive children. An object with no entity is stored by name
            // only and gets no ID.
            IDatabaseEntity entity = instance.GetComponentInChildren<IDatabaseEntity>(true);

            if (entity == null)
            {
                DENLib.AddObject(name, instance);
                return instance;
            }
            // A classified entity gets a free ID inside its own asset table. Any other entity gets
            // the requested ID or a random one.
            bool classified = UTITech.TryClassify(entity, out UTITech.AssetType kind);
            DatabaseID assetId = UTITech.ResolveAssetID(kind, classified, modId, id, name);

            entity.Entity.GUID = assetId;
            entity.Entity.Name = name;

            if (icon)
                entity.Entity.SpriteIcon = icon;

            // Every object that has an entity also goes into the non-streamable table, which the
            // later ID checks read for every asset type.
            TABSLib.m_nonStreamableAssets[assetId] = instance;

            if (entity is CharacterItem characterItem)
                characterItem.ForceSetField("m_showInEditor", true);

            if (classified)
            {
                switch (kind)
                {
                    case UTITech.AssetType.Prop:
                        TABSLib.m_characterProps[assetId] = instance;
                        break;

                    case UTITech.AssetType.UnitBase:
                        TABSLib.m_unitBases[assetId] = instance;
                        // A unit base also gets a blueprint so that it can be picked in the unit
                        // creator.
                        UTITech.AddEditorBase(name, instance, icon);
                        break;

                    case UTITech.AssetType.Ability:
                        TABSLib.m_combatMoves[assetId] = instance;
                        break;

                    case UTITech.AssetType.Weapon:
                        TABSLib.m_weapons[assetId] = instance;
                        break;

                    case UTITech.AssetType.Projectile:
                        TABSLib.m_projectiles[assetId] = instance;
                        break;
                }
            }

            DENLib.AddObject(name, instance);

            Loader.Log($"Added object {instance.name} with name {name} (ID {assetId}) to the library.");

            return instance;
        }
    }
}
