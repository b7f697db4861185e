/*
 * BepInEx plugin entry point: on Awake it binds the debug setting, applies every Harmony patch in
 * this assembly, marks the DEN library ready and subscribes to scene loads. When the unit-creator
 * scene loads, each blueprint in EditorBases is appended to the editor's unit bases with no
 * restriction. The three logging helpers print only while the debug setting is on.
 */
using BepInEx;
using BepInEx.Configuration;
using DirectEmbedNest.Libraries;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.Workshop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Landfall.TABS.UnitEditor.UnitEditorManager;

namespace DirectEmbedNest;

[BepInPlugin("CaltaRia.DirectEmbedNest", "DirectEmbedNest", "1.0.0")]
internal class Loader : BaseUnityPlugin
{
	public static string modName = "DirectEmbedNest";
	public static readonly List<UnitBlueprint> EditorBases = new List<UnitBlueprint>();
	public static ConfigEntry<bool> EnableDebug;

	/// <summary>
	/// Config is bound first so the log helpers have their flag; ApplyHarmony catches its own
	/// errors, so RaiseReady still runs even when patching fails.
	/// </summary>
	private void Awake()
	{
		try
		{
			Debug.Log($"Loading {modName}!");
			RegisterConfig();
			ApplyHarmony();
			DENLib.RaiseReady();
			SceneManager.sceneLoaded += OnSceneLoaded;
			Debug.Log($"Successfully loaded {modName}!");
		}
		catch (Exception e)
		{
			LogError("Fatal error, mod loading failed: " + e);
			LogWarning("Please contact CaltaRia or try reloading the game for proper installation...");
		}
	}

	private void ApplyHarmony()
	{
		try
		{
			new Harmony(modName).PatchAll(Assembly.GetExecutingAssembly());
			Log("Harmony patched successfully!");
		}
		catch (Exception e)
		{
			LogError("Harmony patch failed: " + e);
			LogWarning("Please contact CaltaRia or try reloading the game for proper installation...");
		}
	}

	public static void Log(string message)
	{
		// Until RegisterConfig runs EnableDebug is null and messages are dropped; with debug off,
		// errors are silent too.
		if (EnableDebug != null && EnableDebug.Value)
		{
			Debug.Log(modName + " [Log] : " + message);
		}
	}

	public static void LogWarning(string message)
	{
		if (EnableDebug != null && EnableDebug.Value)
		{
			Debug.LogWarning(modName + " [Warn] : " + message);
		}
	}

	public static void LogError(string message)
	{
		if (EnableDebug != null && EnableDebug.Value)
		{
			Debug.LogError(modName + " [Error] : " + message);
		}
	}

	private void RegisterConfig()
	{
		EnableDebug = Config.Bind("Enable Debug", "EnableDebug", false, "Enable Mod Debug.");
		Log("Debug configuration registered. Debug: " + EnableDebug.Value);
	}

	public static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name != "UnitCreator_GamepadUI")
		{
			return;
		}

		// Takes the first root object carrying a UnitEditorManager; without one the scene is left
		// alone.
		UnitEditorManager unitEditorManager = scene.GetRootGameObjects()
			.Select(go => go.GetComponent<UnitEditorManager>())
			.FirstOrDefault(m => m != null);
		if (unitEditorManager == null)
		{
			return;
		}

		List<UnitBaseWrapper> list = new List<UnitBaseWrapper>(unitEditorManager.UnitBases);
		foreach (UnitBlueprint editorBase in EditorBases)
		{
			UnitBaseWrapper wrapper = new UnitBaseWrapper
			{
				BaseDisplayName = editorBase.Entity.Name,
				UnitBaseBlueprint = editorBase,
				UnitBaseRestriction = CharacterItem.UnitBaseRestrictions.None
			};
			// The icon arrives asynchronously: the wrapper is added now without one, and the
			// callback, capturing this iteration's wrapper, sets BaseIcon later.
			editorBase.Entity.GetSpriteIconAsync(delegate(Sprite sprite)
			{
				wrapper.BaseIcon = sprite;
			});
			list.Add(wrapper);
		}
		// Arrays cannot grow, so the built list replaces the manager's array wholesale.
		unitEditorManager.UnitBases = list.ToArray();
	}
}
