/*
 * Checks that the NightOfNightmares jadebox gives each ManaFreezer card its own cost and freeze
 * level in every battle zone, and that cards are left alone without the box. It also checks that
 * the box's start-panel toggle only stays on while the TroubleSizing puzzle flag is set. Last, it
 * checks that a failing toggle check is logged rather than thrown.
 */
using System.Reflection;
using HarmonyLib;
using LBoL.Base;
using LBoL.Core.Cards;
using LBoL.Core.Units;
using LBoL.Presentation.UI.Panels;
using PelreVia.JadeBoxes;
using UnityEngine;
using Xunit;

namespace PelreVia.Tests
{
	public class NightOfNightmaresTests : PluginTest
	{
		[Fact]
		public void Freezers_GetTheirOwnCostAndLevelInEveryZone()
		{
			var battle = StartRun(new NightOfNightmaresJadebox()).EnterBattle(new EnemyUnit());
			var shared = new NightMana4().Config;
			// Two NightMana1 cards go to different zones, so one card type appearing twice still
			// gets a separate result.
			var cards = new ManaFreezer[] { new NightMana1(), new NightMana2(), new NightMana3(), new NightMana4(), new NightMana1() };
			battle.AddCardToHand(cards[0]);
			battle.AddCardToDrawZone(cards[1], DrawZoneTarget.Top);
			battle.AddCardToDiscard(cards[2]);
			battle.AddCardToExile(cards[3]);
			battle.AddCardToFollowArea(cards[4]);
			// NightMana4 in exile is expected at level 3, not 4, while the duplicate NightMana1
			// keeps level 1.
			Assert.Equal(new[] { 1, 2, 3, 3, 1 }, cards.Select(card => card.FreezeLevel));
			Assert.All(cards, card => Assert.True(card.Config.Mana == ManaGroup.Anys(card.FreezeLevel) && card.FreezeTimes == 1));
			// This config came from a card that was never added, so its default mana shows the
			// other cards did not write into a shared config.
			Assert.Equal(default(ManaGroup), shared.Mana);
		}

		[Fact]
		public void Freezers_StayAsTheyAreWithoutTheBox()
		{
			var battle = StartRun().EnterBattle(new EnemyUnit());
			var card = new NightMana3();
			// The tuple is taken before the add, so the comparison covers both the config and the
			// freeze values.
			var before = (card.Config, card.FreezeTimes, card.FreezeLevel);
			battle.AddCardToHand(card);
			Assert.Equal(before, (card.Config, card.FreezeTimes, card.FreezeLevel));
		}

		[Fact]
		public void Toggle_StaysOnOnlyWithTroubleSizing()
		{
			var panel = new GameObject().AddComponent<StartGamePanel>();
			var toggle = panel._jadeBoxToggles["NightOfNightmaresJadebox"].Toggle;
			toggle.isOn = true;
			// The toggle falls back to off at once, because TroubleSizing is not set yet.
			Assert.False(toggle.isOn);
			panel._puzzleToggles[PuzzleFlag.TroubleSizing].Toggle.isOn = true;
			toggle.isOn = true;
			Assert.True(toggle.isOn);
		}

		[Fact]
		public void Toggle_CheckErrorIsLoggedAndThePanelOpens()
		{
			// The original writer is saved so the console can be restored once the log output has
			// been captured.
			var console = Console.Out;
			var log = new StringWriter();
			Console.SetOut(log);
			// The patch method is found by name through its inner class and invoked directly. The
			// panel passed in is built with new rather than AddComponent, and the call returning
			// normally is what shows the panel still opens.
			var check = AccessTools.Method(AccessTools.Inner(typeof(NightOfNightmaresJadebox), "StartGamePanel_Patches"), "RequireTroubleSizingForLongNight");
			check.Invoke(null, new object[] { new StartGamePanel() });
			Console.SetOut(console);
			Assert.Contains("[Error  :PelreVia] Error while checking jadebox toggle", log.ToString());
		}
	}
}
