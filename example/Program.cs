// Stands in for LBoL.exe starting BepInEx: loads the plug-ins, starts each on a GameObject, opens the
// start panel and prints its jadebox toggles, then destroys the plug-ins.
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using LBoL.Presentation.UI.Panels;
using UnityEngine;

var pluginTypes = new List<Type>();
if (args.Contains("--watermark"))
	pluginTypes.Add(typeof(AddWatermark.WatermarkPlugin));
pluginTypes.AddRange(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Toolbox.dll")).GetTypes().Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin))));

var manager = new GameObject("BepInEx_Manager");
var plugins = pluginTypes.Select(type =>
{
	Chainloader.PluginInfos[type.GetCustomAttribute<BepInPlugin>()!.GUID] = new PluginInfo { Location = type.Assembly.Location };
	return manager.AddComponent(type);
}).ToList();

var panel = new GameObject("StartGamePanel").AddComponent<StartGamePanel>();
foreach (var toggle in panel._jadeBoxToggles.Values)
	Console.WriteLine($"{toggle.JadeBox.Name}: {toggle.JadeBox.Description}");

plugins.ForEach(UnityEngine.Object.Destroy);
