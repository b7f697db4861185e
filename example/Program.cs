// Starts the plug-in as the mod loader does, then uses it once as a dependent mod would.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using DirectEmbedNest.Libraries;
using DirectEmbedNest.Utilities;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using UnityEngine;
using UnityEngine.SceneManagement;

// The mod loader's part: the config folder, then the plug-in class found by its attribute.
Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
Type plugin = typeof(DENLib).Assembly.GetTypes().Single(type => type.IsDefined(typeof(BepInPlugin), false));
new GameObject("BepInEx_Manager").AddComponent(plugin);

if (!DENLib.Ready)
{
	Console.WriteLine("DirectEmbedNest did not get ready.");
	return 1;
}

// A dependent mod's part. Placeholder art: blank sprites.
Sprite icon = new Sprite { name = "Blank icon" };
GameObject knightBase = new GameObject("KnightBase");
knightBase.AddComponent<Unit>();
GameObject sword = new GameObject("Sword");
sword.AddComponent<WeaponItem>();

UTICreate.InitObject("Knight Base", knightBase, icon, "ExampleMod", 7, 1);
UTICreate.InitObject("Sword", sword, icon, "ExampleMod", 7, 1);
Faction faction = UTICreate.CreateFaction("Example Faction", icon, true, false, new Color(0.2f, 0.4f, 0.8f, 1f), 50, 100);
UTICreate.CreateUnit("Knight", 300, 7, 0, faction, icon);

// The game's part: the gamepad unit creator scene, holding the game's own bases.
GameObject editor = new GameObject("UnitEditor");
editor.AddComponent<UnitEditorManager>().UnitBases = new[] { "Humanoid", "Horse" }
	.Select(name => new UnitEditorManager.UnitBaseWrapper { BaseDisplayName = name })
	.ToArray();
SceneManager.LoadScene("UnitCreator_GamepadUI", LoadSceneMode.Single, editor);

Console.WriteLine("Weapons:");
foreach (var entry in TABSLib.m_weapons)
	Console.WriteLine($"  {entry.Key} {entry.Value.name}");
Console.WriteLine("Unit bases:");
foreach (var entry in TABSLib.m_unitBases)
	Console.WriteLine($"  {entry.Key} {entry.Value.name}");
Console.WriteLine("Factions:");
foreach (var entry in TABSLib.m_factions)
	Console.WriteLine($"  {entry.Key} {entry.Value.Entity.Name}: {string.Join(", ", entry.Value.Units.Select(unit => unit.Entity.Name))}");
Console.WriteLine("Unit blueprints:");
foreach (var entry in TABSLib.m_unitBlueprints)
	Console.WriteLine($"  {entry.Key} {entry.Value.Entity.Name}");
Console.WriteLine("Unit creator bases:");
foreach (UnitEditorManager.UnitBaseWrapper wrapper in editor.GetComponent<UnitEditorManager>().UnitBases)
	Console.WriteLine($"  {wrapper.BaseDisplayName}{(wrapper.BaseIcon ? " (icon: " + wrapper.BaseIcon.name + ")" : "")}");
return 0;
