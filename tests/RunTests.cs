/*
 * Exercises run-level jadebox effects on GameRunController. RainbowCards swaps starting mana for
 * Philosophy, sets reward limits and sets the Debut two-color flag. RustyBattery lowers the Us
 * power cap and takes over the JuanzengZhengming exhibit. Highlander drops owned cards from card
 * rolls made outside battle. Each test starts a fresh run through PluginTest.StartRun and then
 * asserts on the run's state.
 */
using LBoL.Base;
using LBoL.ConfigData;
using LBoL.Core;
using LBoL.Core.Cards;
using LBoL.Core.Randoms;
using LBoL.EntityLib.Adventures;
using LBoL.EntityLib.Exhibits.Adventure;
using LBoL.Presentation;
using PelreVia.JadeBoxes;
using Xunit;

namespace PelreVia.Tests
{
	public class RunTests : PluginTest
	{
		[Fact]
		public void RainbowCards_TurnsTheExhibitsManaIntoPhilosophy()
		{
			var run = StartRun(new RainbowCardsJadebox());
			// Unchanged starting mana is expected as one White plus one Philosophy.
			Assert.Equal(ManaGroup.Single(ManaColor.White) + ManaGroup.Philosophies(1), run.BaseMana);
			Assert.Equal((1, 1), (run.RewardAndShopCardColorLimitFlag, run.AdditionalRewardCardCount));
			Assert.True(TwoColorStart(run));
		}

		[Fact]
		public void RainbowCards_LeavesChangedManaAndOtherRunsAlone()
		{
			var run = StartRun(new RainbowCardsJadebox(), new GreenManaJadebox());
			// GreenManaJadebox adds Green, and the expected mana keeps Red and has no Philosophy,
			// so the conversion is skipped once base mana has changed.
			Assert.Equal(ManaGroup.Single(ManaColor.White) + ManaGroup.Single(ManaColor.Red) + ManaGroup.Single(ManaColor.Green), run.BaseMana);
			// A run without the box must leave the Debut flag false.
			Assert.False(TwoColorStart(StartRun()));
		}

		/// <summary>
		/// Runs the Debut adventure against in-memory storage and reads "$twoColorStart". A missing
		/// variable counts as false, just like a stored false.
		/// </summary>
		static bool TwoColorStart(GameRunController run)
		{
			var storage = new InMemoryVariableStorage();
			run.EnterAdventure(new Debut(), storage);
			return storage.TryGetValue("$twoColorStart", out bool twoColorStart) && twoColorStart;
		}

		/// <summary>
		/// Gains one Green base mana when added, which changes the run's base mana alongside the
		/// box under test.
		/// </summary>
		class GreenManaJadebox : JadeBox
		{
			protected override void OnAdded() => GameRun.GainBaseMana(ManaGroup.Single(ManaColor.Green));
		}

		[Fact]
		public void RustyBattery_LowersTheCapAndTakesOverJuanzengZhengming()
		{
			var run = StartRun(new RustyBatteryJadebox());
			var us = run.Player.Us;
			// With the box, the cap starts at 2.
			Assert.Equal(2, us.MaxPowerLevel);
			run.GainExhibit(new JuanzengZhengming { Value1 = 2 });
			// The exhibit with Value1 2 raises the cap to 4 and makes Us unlimited. Without the
			// box, the same exhibit gives 5 and OncePerBattle.
			Assert.Equal((4, UsRepeatableType.Unlimited), (us.MaxPowerLevel, us.UsRepeatableType));
			// Setting a value below the cap directly is kept as is.
			us.MaxPowerLevel = 1;
			Assert.Equal(1, us.MaxPowerLevel);
		}

		[Fact]
		public void RustyBattery_Absent_LeavesJuanzengZhengmingItsOwnEffect()
		{
			var run = StartRun();
			run.GainExhibit(new JuanzengZhengming { Value1 = 2 });
			Assert.Equal((5, UsRepeatableType.OncePerBattle), (run.Player.Us.MaxPowerLevel, run.Player.Us.UsRepeatableType));
		}

		[Fact]
		public void Highlander_SkipsOwnedCardsOutsideBattleOnly()
		{
			var run = StartRun(new HighlanderJadebox());
			run.BaseDeck.AddRange(new Card[] { new NightMana1(), new NightMana2() });
			// Uses a fixed seed of 1 and an empty weight table to ask for 4 cards, then sorts the
			// ids so the order of the roll does not matter.
			string[] Roll(bool battleRolling, Predicate<CardConfig> filter = null) => run
				.RollCards(new RandomGen(1), new CardWeightTable(), 4, null, false, false, battleRolling, false, filter)
				.Select(card => card.Id).OrderBy(id => id).ToArray();
			// NightMana1 and NightMana2 are already in the deck, so only NightMana3 and NightMana4
			// remain outside battle.
			Assert.Equal(new[] { "NightMana3", "NightMana4" }, Roll(false));
			// A caller filter is applied on top of the owned-card exclusion.
			Assert.Equal(new[] { "NightMana4" }, Roll(false, config => config.Id != "NightMana3"));
			// Battle rolls skip the exclusion and return the full 4 cards.
			Assert.Equal(4, Roll(true).Length);
		}
	}
}
