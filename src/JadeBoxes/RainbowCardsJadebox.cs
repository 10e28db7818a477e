/*
 * Widens card rewards and reshapes starting mana while this jade box is in the run. Adding the box
 * raises the color-limit flag and the extra reward card count by one each. A constructor postfix
 * swaps the start exhibit's base mana for the same amount of philosophy mana. A story postfix sets
 * the two-color start variable.
 */
using System;
using HarmonyLib;
using LBoL.Base;
using LBoL.Core;
using LBoL.EntityLib.Adventures;
using LBoLEntitySideloader.Attributes;

namespace PelreVia.JadeBoxes
{
	[EntityLogic(typeof(RainbowCardsDef))]
	public sealed class RainbowCardsJadebox : JadeBox
	{
		/// <summary>
		/// Set by the constructor postfix. Because it is static, it keeps the start exhibit of the
		/// most recent run.
		/// </summary>
		private static Exhibit initialExhibit;

		protected override void OnAdded()
		{
			GameRun.RewardAndShopCardColorLimitFlag++;
			GameRun.AdditionalRewardCardCount++;
		}

		[HarmonyPatch(typeof(GameRunController))]
		private class GameRunController_Patches
		{
			[HarmonyPatch(MethodType.Constructor, new Type[] { typeof(GameRunStartupParameters) })]
			[HarmonyPostfix]
			private static void ConvertExhibitManaToPhilosophy(GameRunController __instance, GameRunStartupParameters startupParameters)
			{
				if (__instance.HasJadeBox<RainbowCardsJadebox>())
				{
					initialExhibit = startupParameters.InitExhibit;
					// Converts only when the run's base mana is exactly the player's initial mana
					// plus the exhibit's. For example, an exhibit adding 1 mana gains 1 philosophy
					// mana and then loses that 1 mana.
					if ((startupParameters.Player.Config.InitialMana + initialExhibit.BaseMana.Value) == __instance.BaseMana)
					{
						__instance.GainBaseMana(ManaGroup.Philosophies(initialExhibit.BaseMana.Value.Amount));
						__instance.LoseBaseMana(initialExhibit.BaseMana.Value);
					}
				}
			}
		}

		[HarmonyPatch(typeof(Debut))]
		private class Debut_Patches
		{
			[HarmonyPatch("InitVariables", new Type[] { typeof(Yarn.IVariableStorage) })]
			[HarmonyPostfix]
			private static void DisableExhibitSwap(Debut __instance, Yarn.IVariableStorage storage)
			{
				if (__instance.GameRun.HasJadeBox<RainbowCardsJadebox>())
				{
					storage.SetValue("$twoColorStart", true);
				}
			}
		}
	}
}
