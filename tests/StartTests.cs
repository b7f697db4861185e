/*
 * Checks what loading the plug-in leaves behind and how it extends the unit creator. The
 * PluginTest base does the load, and the first test reads its captured output and ready record.
 * The second test loads two scenes through SceneManager, whose sceneLoaded handlers run at once,
 * and compares the unit editor managers in them.
 */
using System.Linq;
using DirectEmbedNest.Libraries;
using DirectEmbedNest.Utilities;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Landfall.TABS.UnitEditor.UnitEditorManager;

namespace DirectEmbedNest.Tests
{
	public class StartTests : PluginTest
	{
		[Fact]
		public void LoadWithDebugPrintsLogsAndRaisesReadyPastAFailingHandler()
		{
			Assert.True(DENLib.Ready);
			Assert.Contains("DirectEmbedNest [Log] : Debug configuration registered. Debug: True", LoadOutput);
			Assert.Contains("DirectEmbedNest [Log] : Harmony patched successfully!", LoadOutput);
			Assert.Contains("Successfully loaded DirectEmbedNest!", LoadOutput);
			Assert.Equal(new[] { true }, ReadySeen);
		}

		[Fact]
		public void UnitCreatorListsGameBasesThenRegisteredUnitBases()
		{
			Sprite icon = new Sprite();
			GameObject prefab = new GameObject("Creator Base");
			prefab.AddComponent<Unit>();
			GameObject unitBase = UTICreate.InitObject("Creator Base", prefab, icon, "Tests", 31, 1);

			UnitBaseWrapper[] gameBases = { new UnitBaseWrapper { BaseDisplayName = "Humanoid" }, new UnitBaseWrapper { BaseDisplayName = "Horse" } };
			UnitEditorManager creator = new GameObject("Creator").AddComponent<UnitEditorManager>();
			UnitEditorManager elsewhere = new GameObject("Elsewhere").AddComponent<UnitEditorManager>();
			creator.UnitBases = gameBases;
			elsewhere.UnitBases = gameBases;
			// Only the scene named UnitCreator_GamepadUI is expected to gain bases; its manager is
			// a root object beside one that has no manager.
			SceneManager.LoadScene("UnitCreator_GamepadUI", LoadSceneMode.Single, new GameObject("Camera"), creator.gameObject);
			SceneManager.LoadScene("UnitCreator", LoadSceneMode.Single, elsewhere.gameObject);

			// The game's bases stay first and one wrapper per registered unit base follows, in a
			// new array, so the other scene's manager keeps the very array both started with.
			Assert.Equal(gameBases, creator.UnitBases.Take(2));
			Assert.Equal(2 + TABSLib.m_unitBases.Count, creator.UnitBases.Length);
			UnitBaseWrapper added = Assert.Single(creator.UnitBases, wrapper => wrapper.BaseDisplayName == "Creator Base");
			Assert.Same(unitBase, added.UnitBaseBlueprint.UnitBase);
			Assert.Same(icon, added.BaseIcon);
			Assert.Same(gameBases, elsewhere.UnitBases);
		}
	}
}
