// Stand-in for BepInEx: the plug-in attributes, the plug-in base class with its log, and the loaded plug-ins.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		/// <summary>
		/// Version is dropped here, unlike BepInEx, which keeps it as a Version property.
		/// </summary>
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
		}

		public string GUID { get; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency : Attribute
	{
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

		public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInProcess : Attribute
	{
		public BepInProcess(string ProcessName) { }
	}

	public class PluginInfo
	{
		public string Location { get; set; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

		protected ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Bootstrap
{
	public static class Chainloader
	{
		/// <summary>The loaded plug-ins by GUID.</summary>
		public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		readonly string sourceName;

		public ManualLogSource(string sourceName) => this.sourceName = sourceName;

		/// <summary>
		/// Writes to the console here; BepInEx sends it to its log listeners.
		/// </summary>
		public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");

		public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
	}
}
