// Stand-in for the mod loader (BepInEx): not the loader, only the members that the plug-in calls.
// The loader's part, finding the plug-in class by its attribute and adding it to a GameObject, is
// done by whoever runs the plug-in (the example, the tests), after setting Paths.ConfigPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
			this.Version = Version;
		}

		public string GUID { get; }

		public string Name { get; }

		public string Version { get; }
	}

	public static class Paths
	{
		public static string ConfigPath { get; set; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		/// <summary>
		/// The plug-in's settings file is &lt;Paths.ConfigPath&gt;/&lt;plugin GUID&gt;.cfg.
		/// </summary>
		protected BaseUnityPlugin()
		{
			BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
			Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
		}

		public ConfigFile Config { get; }
	}
}

namespace BepInEx.Configuration
{
	/// <summary>
	/// A settings file of "[Section]" headers followed by "Key = Value" lines; "#" starts a comment.
	/// </summary>
	public class ConfigFile
	{
		private readonly string path;
		private readonly List<string> lines;

		public ConfigFile(string path)
		{
			this.path = path;
			lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
		}

		/// <summary>
		/// Returns the value stored under the section and key; a setting that the file lacks is
		/// written there with its default, so that the user can find and change it.
		/// </summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
		{
			string currentSection = null;
			foreach (string rawLine in lines)
			{
				string line = rawLine.Trim();
				int separator = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]"))
					currentSection = line.Substring(1, line.Length - 2);
				else if (currentSection == section && !line.StartsWith("#") && separator > 0 && line.Substring(0, separator).Trim() == key)
					return new ConfigEntry<T>((T)Convert.ChangeType(line.Substring(separator + 1).Trim(), typeof(T), CultureInfo.InvariantCulture));
			}

			lines.AddRange(new[] { "", $"[{section}]", "", $"## {description}", $"{key} = {Convert.ToString(defaultValue, CultureInfo.InvariantCulture)}" });
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(path, lines);
			return new ConfigEntry<T>(defaultValue);
		}
	}

	public class ConfigEntry<T>
	{
		public ConfigEntry(T value)
		{
			Value = value;
		}

		public T Value { get; set; }
	}
}
