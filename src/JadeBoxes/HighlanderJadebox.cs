/*
 * Adds a jade box that keeps cards rolled outside battle from repeating cards already in the run's
 * deck. When this jade box is active and the roll is not a battle roll, a Harmony prefix on
 * GameRunController.RollCards wraps the caller's card filter with AlsoAbsentFromLibrary. That
 * method keeps the old filter's verdict and also rejects any config whose Id matches a card in
 * BaseDeck.
 */
using System;
using System.Linq;

using LBoL.Base;
using LBoL.Core;
using LBoL.Core.Randoms;
using LBoL.Core.Cards;
using LBoL.ConfigData;

using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;

using UnityEngine.UI;
using HarmonyLib;
using LBoL.Presentation.UI.Panels;
using LBoL.Presentation.UI.ExtraWidgets;
using LBoL.Presentation.UI.Widgets;


namespace PelreVia.JadeBoxes
{
    public sealed class HighlanderDef : JadeBoxTemplate
    {
        public override IdContainer GetId()
        {
            return nameof(HighlanderJadebox);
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

    [EntityLogic(typeof(HighlanderDef))]
    public sealed class HighlanderJadebox : JadeBox
    {
        public static bool IsHighlander(GameRunController? run)
        {
            return run?.HasJadeBox<HighlanderJadebox>() ?? false;
        }

        public static bool AlsoAbsentFromLibrary(GameRunController run, Predicate<CardConfig>? prevPred, CardConfig cardCfg)
        {
            // A null previous filter counts as accepting every card, so only the deck check
            // applies.
            return (prevPred == null || prevPred(cardCfg))
                && !run.BaseDeck.Any(card => card.Config.Id == cardCfg.Id);
        }

        [HarmonyPatch(typeof(GameRunController))]
        class GameRunController_Patches
        {
            [HarmonyPatch(nameof(GameRunController.RollCards), new[] {
                typeof(RandomGen), typeof(CardWeightTable), typeof(int), typeof(ManaGroup?), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(Predicate<CardConfig>)
            })]
            [HarmonyPrefix]
            static void ExcludeLibraryCardsFromNonBattleRolls(ref bool battleRolling, ref Predicate<CardConfig>? filter, GameRunController __instance)
            {
                if (IsHighlander(__instance) && !battleRolling)
                {
                    // Held in a local because a lambda can't capture a ref parameter, and so that
                    // the new filter calls the previous predicate instead of itself.
                    var predCopy = filter;
                    filter = (cfg) => HighlanderJadebox.AlsoAbsentFromLibrary(__instance, predCopy, cfg);
                }
            }
        }
    }
}
