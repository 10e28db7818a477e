/*
 * Adds a jade box that rewrites the ManaFreezer cards NightMana1 to NightMana4 for the run.
 * Postfixes on the BattleController methods that put a card in hand, draw pile, discard, exile or
 * follow area all pass the card to AdjustLongNight. That method gives the card an any-colour mana
 * cost and a FreezeTimes of 1, then swaps in the changed config. A getter postfix sets FreezeLevel
 * to match. A postfix on the start-game panel's Awake switches this jade box's toggle back off
 * unless the TroubleSizing puzzle toggle is on.
 */
using System;
using LBoL.Base;
using LBoL.Core;
using LBoL.Core.Battle;
using LBoL.Core.Cards;
using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;
using LBoLEntitySideloader.Utils;
using LBoL.ConfigData;
using HarmonyLib;
using LBoL.Presentation.UI.Panels;
using System.Linq;
using UnityEngine.Events;

namespace PelreVia.JadeBoxes
{
    public sealed class NightOfNightmaresDef : JadeBoxTemplate
    {
        public override IdContainer GetId()
        {
            return nameof(NightOfNightmaresJadebox);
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

    [EntityLogic(typeof(NightOfNightmaresDef))]
    public sealed class NightOfNightmaresJadebox : JadeBox
    {
        public static bool IsNightOfNightmares(GameRunController? run)
        {
            return run?.HasJadeBox<NightOfNightmaresJadebox>() ?? false;
        }

        public static void AdjustLongNight(BattleController battle, Card card)
        {
            if (IsNightOfNightmares(battle.GameRun) && card is ManaFreezer freezer)
            {
                // The edits go to the result of Copy, which then replaces the card's Config as a
                // whole.
                var cardCfg = freezer.Config.Copy();

                // Costs map to 1, 2 and 3 any-colour mana, with NightMana3 and NightMana4 both at
                // 3. Any other ManaFreezer keeps its cost but still gets FreezeTimes 1 and the
                // copied config.
                if (freezer is NightMana1)
                    cardCfg.Mana = ManaGroup.Anys(1);
                else if (freezer is NightMana2)
                    cardCfg.Mana = ManaGroup.Anys(2);
                else if (freezer is NightMana3 || freezer is NightMana4)
                    cardCfg.Mana = ManaGroup.Anys(3);

                freezer.FreezeTimes = 1;
                freezer.Config = cardCfg;
            }
        }

        [HarmonyPatch(typeof(ManaFreezer))]
        class ManaFreezer_Patches
        {
            [HarmonyPatch(nameof(ManaFreezer.FreezeLevel), MethodType.Getter)]
            [HarmonyPostfix]
            static void GetFreezeLevel(ManaFreezer __instance, ref int __result)
            {
                // Uses the same 1, 2, 3 mapping as AdjustLongNight. For other ManaFreezer types,
                // or when the jade box is absent, the original getter's value stands.
                if (IsNightOfNightmares(__instance.GameRun))
                {
                    if (__instance is NightMana1)
                        __result = 1;
                    else if (__instance is NightMana2)
                        __result = 2;
                    else if (__instance is NightMana3 || __instance is NightMana4)
                        __result = 3;
                }
            }
        }

        [HarmonyPatch(typeof(BattleController))]
        class BattleController_Patches
        {

            /// <summary>
            /// Each postfix runs after the original method, so cards created mid-battle in any of
            /// these zones get adjusted. A card put into several zones is adjusted each time.
            /// </summary>
            [HarmonyPatch(nameof(BattleController.AddCardToHand), new Type[] { typeof(Card), typeof(bool) })]
            [HarmonyPostfix]
            static void AdjustLongNightAddedToHand(BattleController __instance, Card card)
            {
                AdjustLongNight(__instance, card);
            }

            [HarmonyPatch(nameof(BattleController.AddCardToDrawZone), new Type[] { typeof(Card), typeof(DrawZoneTarget) })]
            [HarmonyPostfix]
            static void AdjustLongNightAddedToDrawPile(BattleController __instance, Card card)
            {
                AdjustLongNight(__instance, card);
            }

            [HarmonyPatch(nameof(BattleController.AddCardToDiscard), new Type[] { typeof(Card) })]
            [HarmonyPostfix]
            static void AdjustLongNightAddedToDiscard(BattleController __instance, Card card)
            {
                AdjustLongNight(__instance, card);
            }

            [HarmonyPatch(nameof(BattleController.AddCardToExile), new Type[] { typeof(Card) })]
            [HarmonyPostfix]
            static void AdjustLongNightAddedToExile(BattleController __instance, Card card)
            {
                AdjustLongNight(__instance, card);
            }

            [HarmonyPatch(nameof(BattleController.AddCardToFollowArea), new Type[] { typeof(Card) })]
            [HarmonyPostfix]
            static void AdjustLongNightAddedToFollowArea(BattleController __instance, Card card)
            {
                AdjustLongNight(__instance, card);
            }
        }

        [HarmonyPatch(typeof(StartGamePanel))]
        class StartGamePanel_Patches
        {
            [HarmonyPatch("Awake")]
            [HarmonyPostfix]
            static void RequireTroubleSizingForLongNight(StartGamePanel __instance)
            {
                try
                {
                    // If no toggle holds this jade box, FirstOrDefault on the dictionary yields a
                    // default pair with a null Value, and the null-conditional call then skips
                    // adding the listener.
                    var jt = __instance._jadeBoxToggles.FirstOrDefault((t) => t.Value.JadeBox is NightOfNightmaresJadebox).Value;

                    jt?.Toggle.onValueChanged.AddListener((bool b) =>
                    {
                        // The check runs whenever this toggle's value changes. Turning it on while
                        // the TroubleSizing toggle is missing or off flips it straight back off.
                        if (jt.IsOn && (!__instance._puzzleToggles.TryGetValue(PuzzleFlag.TroubleSizing, out var pt) || !pt.Toggle.isOn))
                            jt.Toggle.isOn = false;
                    });
                }
                catch (Exception e)
                {
                    // The exception is logged rather than rethrown, so it does not escape the
                    // patched Awake.
                    BepinexPlugin.log.LogError($"Error while checking jadebox toggle and puzzle flags compat\n{e}");
                }
            }
            

        }
    }
}
