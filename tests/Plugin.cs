using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using DirectEmbedNest.Libraries;
using UnityEngine;
using Xunit;

// The tests share one process with the stand-ins' static game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DirectEmbedNest.Tests
{
	/// <summary>
	/// Starts the plug-in once, as the mod loader does, with debug logging turned on in its settings
	/// file and a unit ID registry left by an earlier session.
	/// </summary>
	public abstract class PluginTest
	{
		public static readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "DirectEmbedNest.Tests." + Guid.NewGuid().ToString("N"));
		public static readonly List<bool> ReadySeen = new List<bool>();
		public static string LoadOutput;

		private static readonly Lazy<bool> Started = new Lazy<bool>(() =>
		{
			Directory.CreateDirectory(ConfigPath);
			File.WriteAllText(Path.Combine(ConfigPath, "CaltaRia.DirectEmbedNest.cfg"), "[Enable Debug]\nEnableDebug = true\n");
			File.WriteAllLines(Path.Combine(ConfigPath, "Direct_Embed_NestUnitIDs.cfg"), UtilityTests.SavedRegistry);
			Paths.ConfigPath = ConfigPath;

			DENLib.OnReady += () => throw new InvalidOperationException("A dependent mod failed.");
			DENLib.OnReady += () => ReadySeen.Add(DENLib.Ready);

			Type plugin = typeof(DENLib).Assembly.GetTypes().Single(type => type.IsDefined(typeof(BepInPlugin), false));
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				new GameObject("BepInEx_Manager").AddComponent(plugin);
			}
			finally
			{
				Console.SetOut(console);
			}

			LoadOutput = output.ToString();
			return true;
		});

		protected PluginTest()
		{
			_ = Started.Value;
		}
	}
}
