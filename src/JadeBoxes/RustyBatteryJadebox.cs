/*
 * Registers a jade box that weakens the ultimate skill. While it is in a run, the power-level cap
 * reads one lower. One exhibit's add handler is replaced so that its raise survives that
 * reduction.
 */
using LBoL.Base;
using LBoL.ConfigData;
using LBoL.Core;
using LBoL.Core.Units;
using HarmonyLib;
using LBoLEntitySideloader;
using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;
using System;
using LBoL.EntityLib.Exhibits.Adventure;

namespace PelreVia.JadeBoxes
{
	public sealed class RustyBatteryDef : JadeBoxTemplate
	{
		public override IdContainer GetId()
		{
			return nameof(RustyBatteryJadebox);
		}

		public override JadeBoxConfig MakeConfig()
		{
			return DefaultConfig();
		}

		public override LocalizationOption LoadLocalization()
		{
			return BepinexPlugin.jadeboxLoc.AddEntity(this);
		}
	}

	[EntityLogic(typeof(RustyBatteryDef))]
	public sealed class RustyBatteryJadebox : JadeBox
	{
		/// <summary>
		/// Null-safe check: a missing run counts as not having the box.
		/// </summary>
		public static bool IsRustyBattery(GameRunController run)
		{
			return run?.HasJadeBox<RustyBatteryJadebox>() ?? false;
		}

		[HarmonyPatch]
		private class UltimateSkill_Patches
		{
			[HarmonyPatch(typeof(UltimateSkill), nameof(UltimateSkill.MaxPowerLevel), MethodType.Getter)]
			[HarmonyPostfix]
			private static void GetLevel(UltimateSkill __instance, ref int __result)
			{
				if (IsRustyBattery(__instance.GameRun))
				{
					// Floors at 1: a cap of 3 reads as 2, while 1 or 0 reads as 1.
					__result = Math.Max(__result - 1, 1);
				}
			}

			[HarmonyPatch(typeof(JuanzengZhengming), "OnAdded")]
			[HarmonyPrefix]
			private static bool SetLevelFix(JuanzengZhengming __instance, PlayerUnit player)
			{
				if (IsRustyBattery(player.GameRun))
				{
					// The += reads through the patched getter, which is already one lower. The
					// extra 1 offsets that, so the net gain is Value1 whenever the stored cap is
					// above 1.
					player.Us.MaxPowerLevel += __instance.Value1 + 1;
					player.Us.UsRepeatableType = UsRepeatableType.Unlimited;
					// Returning false skips the original OnAdded, so the raise is not applied
					// twice.
					return false;
				}
				return true;
			}
		}
	}
}
