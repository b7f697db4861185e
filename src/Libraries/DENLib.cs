/*
 * Keeps two process-wide, name-keyed registries, one of GameObjects and one of UnitBlueprints,
 * plus a readiness flag and event. RaiseReady sets Ready and calls the OnReady subscribers one at
 * a time, so a throwing handler is logged and the rest still run. The add methods reject empty
 * names, nulls and duplicates by returning false, so the first entry stored under a name is the
 * one kept.
 */
using Landfall.TABS;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DirectEmbedNest.Libraries
{
	public static class DENLib
	{
		public static event Action OnReady;
		public static bool Ready { get; internal set; }

		/// <summary>
		/// Any exception while reaching the database or its reflected fields counts as not ready
		/// instead of propagating.
		/// </summary>
		public static bool IsDatabaseReady()
		{
			try
			{
				return TABSLib.landfallContentDatabase != null
					&& TABSLib.AssetLoader != null
					&& TABSLib.m_nonStreamableAssets != null
					&& TABSLib.m_unitBases != null;
			}
			catch
			{
				return false;
			}
		}

		internal static void RaiseReady()
		{
			Ready = true;
			// Ready is set before any handler runs, so a handler that checks it already sees true.
			var handlers = OnReady;
			if (handlers == null)
			{
				return;
			}

			foreach (var handler in handlers.GetInvocationList())
			{
				try
				{
					((Action)handler)();
				}
				catch (Exception ex)
				{
					Loader.LogError("OnReady handler failed: " + ex);
				}
			}
		}
		public static readonly Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();

		public static bool AddObject(string name, GameObject obj)
		{
			if (string.IsNullOrEmpty(name) || obj == null)
			{
				return false;
			}

			if (Objects.ContainsKey(name))
			{
				return false;
			}

			Objects.Add(name, obj);

			return true;
		}
		public static GameObject GetObject(string name)
		{
			// Unlike GetBlueprint, a miss is logged here; a null name makes TryGetValue throw
			// instead.
			if (!Objects.TryGetValue(name, out GameObject obj))
			{
				Loader.LogError($"No object with name {name} found!");
				return null;
			}

			return obj;
		}
		public static readonly Dictionary<string, UnitBlueprint> Blueprints = new Dictionary<string, UnitBlueprint>();

		public static bool AddBlueprint(string name, UnitBlueprint blueprint)
		{
			if (string.IsNullOrEmpty(name) || blueprint == null)
			{
				return false;
			}

			if (Blueprints.ContainsKey(name))
			{
				return false;
			}

			Blueprints.Add(name, blueprint);

			return true;
		}
		public static UnitBlueprint GetBlueprint(string name)
		{
			return Blueprints.TryGetValue(name, out UnitBlueprint blueprint) ? blueprint : null;
		}
		public static GameObject[] GetObjects()
		{
			return Objects.Values.ToArray();
		}
		public static UnitBlueprint[] GetBlueprints()
		{
			return Blueprints.Values.ToArray();
		}
	}
}
