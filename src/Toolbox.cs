/*
 * Boots the plugin under BepInEx. Awake stores the logger and keeps the plugin object alive across
 * scene loads. It then registers the entity definitions with the sideloader and applies every
 * Harmony patch class in the assembly, including the nested ones on the jade boxes. It turns on
 * the watermark only when that optional plugin is loaded. OnDestroy removes the patches made under
 * this plugin's GUID, and PInfo holds the identity strings and the shared Harmony instance.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using LBoL.Core;
using LBoL.Core.Battle;
using LBoL.Core.StatusEffects;
using LBoL.Core.Units;
using LBoL.ConfigData;
using LBoL.Presentation;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Panels;
using LBoL.Presentation.UI.Widgets;
using LBoL.Presentation.Units;
using LBoL.Base;
using LBoL.Core.Randoms;
using LBoL.Core.Cards;
using LBoLEntitySideloader;
using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;

using LBoLEntitySideloader.Utils;

namespace PelreVia
{
    [BepInPlugin(PInfo.GUID, PInfo.Name, PInfo.version)]
    [BepInDependency("neo.lbol.frameworks.entitySideloader", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("neo.lbol.tools.watermark", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInProcess("LBoL.exe")]
    public class BepinexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Uses the same Harmony instance as PInfo, so UnpatchAll(harmony.Id) in OnDestroy removes only
        /// patches made under this GUID.
        /// </summary>
        private static readonly Harmony harmony = PInfo.harmony;
        internal static IResourceSource embeddedSource = new EmbeddedSource(Assembly.GetExecutingAssembly());
        internal static TemplateSequenceTable sequenceTable = new(0);

        internal static DirectorySource directorySource = new(PInfo.GUID, "");
		/// <summary>
		/// The jade box and status effect templates add themselves here through their
		/// LoadLocalization calls. Their text is read from the Jadeboxes and StatusEffects entries
		/// of the directory source.
		/// </summary>
		internal static BatchLocalization jadeboxLoc = new(directorySource, typeof(JadeBoxTemplate), "Jadeboxes");
        internal static BatchLocalization seLoc = new(directorySource, typeof(StatusEffectTemplate), "StatusEffects");

        internal static ManualLogSource log;

        private void Awake()
        {
			// Assigned first, since other code, such as the start-game panel patch, writes to log.
			log = base.Logger;

			DontDestroyOnLoad(gameObject);
			gameObject.hideFlags = HideFlags.HideAndDontSave;

			EntityManager.RegisterSelf();

			harmony.PatchAll();

			if (Chainloader.PluginInfos.ContainsKey("neo.lbol.tools.watermark"))
			{
				WatermarkWrapper.ActivateWatermark();
			}
        }

        private void OnDestroy()
        {
            harmony?.UnpatchAll(harmony.Id);
        }
    }

	public static class PInfo
	{
		public const string GUID = "nornenor.lbol.mods.toolbox";
		public const string Name = "PelreVia";
		public const string version = "0.5.0";
		public static readonly Harmony harmony = new Harmony(GUID);
	}

	internal class WatermarkWrapper
	{
		/// <summary>
		/// The AddWatermark call sits in its own non-inlined method, so the JIT compiles it only
		/// when it is called. Awake calls it only after finding the watermark plugin, so a missing
		/// optional assembly does not break loading.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void ActivateWatermark()
		{
			AddWatermark.API.ActivateWatermark();
		}
	}
}
