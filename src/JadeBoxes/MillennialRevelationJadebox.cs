/*
 * Adds a jade box that lets the player draw cards only during the turn-start draw, and sizes that
 * draw to refill the hand up to MaxHand. A flag set on TurnStarting and cleared on TurnStarted
 * marks this window. The Predraw handler cancels any draw outside it.
 */
using LBoL.ConfigData;
using LBoL.Core;
using LBoL.Core.Units;
using LBoL.Core.Cards;

using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;


namespace PelreVia.JadeBoxes
{
    public sealed class MillennialRevelationDef : JadeBoxTemplate
    {
        public override IdContainer GetId()
        {
            return nameof(MillennialRevelationJadebox);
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

    [EntityLogic(typeof(MillennialRevelationDef))]
    public sealed class MillennialRevelationJadebox : JadeBox
    {
        bool DrawStep;

        protected override void OnEnterBattle()
        {
            HandleBattleEvent(Battle.Player.TurnStarting,OnPreTurnStart);
            HandleBattleEvent(Battle.Player.TurnStarted,OnPostTurnStart);
            HandleBattleEvent(Battle.Predraw, OnPredraw);
        }

        private void OnPreTurnStart(UnitEventArgs args)
        {
            DrawStep = true;
            // For example, with MaxHand 10 and 3 cards in hand, 7 cards are drawn.
            Battle.DrawCardCount = Battle.MaxHand - Battle.HandZone.Count;
        }

        private void OnPostTurnStart(UnitEventArgs args)
        {
            DrawStep = false;
        }

        private void OnPredraw(CardEventArgs args)
        {
            // Each cancelled draw also triggers the jade box's activation notice.
            if (!DrawStep)
            {
                NotifyActivating();
                args.CancelBy(this);
            }
        }
    }
}
