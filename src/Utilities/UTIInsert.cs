/*
 * Appends mod-supplied sound banks, music banks and map assets to the collections the running game
 * already uses. Sounds and music are merged into the category arrays of the banks held by the
 * SoundPlayer and MusicHandler services. Each music effect is also registered as a song keyed by
 * category and sound name. Maps are written through reflection into two private fields of the
 * content database: the ordered map array and the GUID-to-index lookup, which must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace DirectEmbedNest.Utilities
{
    public static class UTIInsert
    {
        /// <summary>
        /// Looked up once. InsertMaps reads both of these fields and replaces them together.
        /// </summary>
        private static readonly FieldInfo MapAssetsField =
            typeof(DM.LandfallContentDatabase)
                .GetField("m_orderedMapAssets", BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly FieldInfo MapIndexField =
            typeof(DM.LandfallContentDatabase)
                .GetField("m_mapAssetIndexLookup", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Each bank's categories go onto the end of the default bank's array, in bank order, with
        /// no duplicate check.
        /// </summary>
        public static void InsertSounds(
            DM.LandfallContentDatabase database,
            SoundBank[] soundBanks)
        {
            SoundBank defaultBank =
                ServiceLocator.GetService<SoundPlayer>().soundBank;

            for (int i = 0; i < soundBanks.Length; i++)
            {
                SoundBankCategory[] categories = soundBanks[i].Categories;

                foreach (SoundBankCategory category in categories)
                {
                    // Reads the first category's mixer group, so the default bank needs at least
                    // one category; every incoming category is routed through that group.
                    category.categoryMixerGroup =
                        defaultBank.Categories[0].categoryMixerGroup;
                }

                List<SoundBankCategory> merged =
                    defaultBank.Categories.ToList();

                merged.AddRange(categories);

                // The array is rebuilt for each bank, so the next bank merges onto the array that
                // is already extended.
                defaultBank.Categories =
                    merged.ToArray();
            }
        }

        /// <summary>
        /// Unlike InsertSounds, this leaves the incoming mixer groups as they are.
        /// </summary>
        public static void InsertMusics(
            DM.LandfallContentDatabase database,
            SoundBank[] soundBanks)
        {
            MusicHandler musicHandler =
                ServiceLocator.GetService<MusicHandler>();

            SoundBank defaultBank =
                musicHandler.bank;

            foreach (SoundBank bank in soundBanks)
            {
                List<SoundBankCategory> merged =
                    defaultBank.Categories.ToList();

                merged.AddRange(bank.Categories);

                foreach (SoundBankCategory category in bank.Categories)
                {
                    foreach (SoundEffectInstance effect in category.soundEffects)
                    {
                        SongInstance song = new SongInstance();

                        // Only the first clip of the first clip type becomes the song's clip, so
                        // each effect needs at least one of each.
                        song.clip =
                            effect.clipTypes[0].clips[0];

                        song.soundEffectInstance =
                            effect;

                        // Keys take the form category/sound; for example, category Battle and
                        // sound Theme give Battle/Theme. A key that is already present keeps its
                        // first song.
                        song.songRef =
                            category.categoryName + "/" + effect.soundRef;

                        if (!musicHandler.m_songs.ContainsKey(song.songRef))
                        {
                            musicHandler.m_songs.Add(
                                song.songRef,
                                song);
                        }
                    }
                }

                defaultBank.Categories =
                    merged.ToArray();
            }
        }

        /// <summary>
        /// A map is skipped when it is null, when the same object is already in the list, or when
        /// its GUID is already indexed.
        /// </summary>
        public static void InsertMaps(
            DM.LandfallContentDatabase database,
            Landfall.TABS.MapAsset[] mapAssets)
        {
            Landfall.TABS.MapAsset[] originalMaps =
                (Landfall.TABS.MapAsset[])MapAssetsField.GetValue(database);

            Dictionary<
                Landfall.TABS.DatabaseID,
                int>
                indexLookup =
                (Dictionary<
                    Landfall.TABS.DatabaseID,
                    int>)
                    MapIndexField.GetValue(database);

            List<Landfall.TABS.MapAsset> merged =
                originalMaps.ToList();

            foreach (Landfall.TABS.MapAsset map in mapAssets)
            {
                if (map == null)
                    continue;

                if (merged.Contains(map))
                    continue;

                if (indexLookup.ContainsKey(map.Entity.GUID))
                    continue;

                // The index is the map's position in the merged array; with 10 existing maps, the
                // first added map gets index 10.
                int newIndex =
                    merged.Count;

                merged.Add(map);

                indexLookup.Add(
                    map.Entity.GUID,
                    newIndex);

                Loader.Log(
                    "Added Map Asset named " +
                    map.MapName);
            }

            // Both fields are set after the loop, so the array and the lookup describe the same
            // order.
            MapAssetsField.SetValue(
                database,
                merged.ToArray());

            MapIndexField.SetValue(
                database,
                indexLookup);
        }
    }
}
