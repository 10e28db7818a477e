using LBoL.Base;
using LBoL.Core.Battle;
using LBoL.Core.Cards;
using LBoL.Core.Units;
using LBoL.EntityLib.EnemyUnits.Character;
using LBoL.EntityLib.StatusEffects.Basic;
using LBoL.Presentation.Units;
using PelreVia.JadeBoxes;
using Xunit;

namespace PelreVia.Tests
{
	public class BattleTests : PluginTest
	{
		/// <summary>
		/// Single() fails if the unit holds no Electric or more than one, so two applies of the
		/// effect would not pass unnoticed.
		/// </summary>
		static int ElectricOf(Unit unit) => unit.StatusEffects.OfType<Electric>().Single().Level;

		[Fact]
		public void Thunderlord_ChargesThePlayerAndEnemiesByAct()
		{
			var run = StartRun(new ThunderlordJadebox());
			// At stage index 1 the player is expected at Electric 4 and the only enemy, at root
			// index 0, at 2.
			run._stageIndex = 1;
			var battle = run.EnterBattle(new EnemyUnit());
			Assert.Equal((4, 2), (ElectricOf(run.Player), ElectricOf(battle.GetEnemyByRootIndex(0))));
		}

		[Fact]
		public void Thunderlord_CapsTheLevelAndChargesSpawnedEnemies()
		{
			// Thunderlord is listed before DoubleTrouble, so the second boss joins after
			// Thunderlord has charged the battle, and Thunderlord must also charge enemies that
			// spawn later.
			var run = StartRun(new ThunderlordJadebox(), new DoubleTroubleJadebox());
			run._stageIndex = 3;
			var battle = run.EnterBattle(new Sanae());
			// At stage index 3 the expected levels are 6 and 3, the capped values.
			Assert.Equal((6, 3), (ElectricOf(run.Player), ElectricOf(battle.GetEnemyByRootIndex(1))));
		}

		[Fact]
		public void DoubleTrouble_AddsAnotherSuppressedBossInTheShuFormation()
		{
			var battle = StartRun(new DoubleTroubleJadebox()).EnterBattle(new Junko());
			// ActiveFormation is static, so it stays "Shu" for the tests that run after this one.
			Assert.Equal("Shu", GameDirector.ActiveFormation);
			var slots = Singleton<GameDirector>.Instance.Formations["Shu"].enemyLocations;
			Assert.Equal(2, battle.AllAliveEnemies.Count());
			Assert.All(battle.AllAliveEnemies, enemy =>
			{
				Assert.True(enemy.HasStatusEffect<StrengthSuppressionSe>());
				// Each enemy's view must sit at the Shu slot with the same index as its RootIndex.
				Assert.Equal(slots[enemy.RootIndex].position, ((UnitView)enemy.View).transform.position);
			});
			// A battle started with the same seed must always add the same second boss, and over
			// seeds 0 to 9 only Remilia and Sanae may appear, both at least once.
			Type Pick(int seed) => StartSeededRun(seed, new DoubleTroubleJadebox()).EnterBattle(new Junko()).GetEnemyByRootIndex(1).GetType();
			var picks = Enumerable.Range(0, 10).Select(Pick).ToList();
			Assert.Equal(picks, Enumerable.Range(0, 10).Select(Pick));
			Assert.Equal(new[] { typeof(Remilia), typeof(Sanae) }, picks.Distinct().OrderBy(type => type.Name));
		}

		[Fact]
		public void DoubleTrouble_LeavesOtherBattlesAlone()
		{
			// Reset first, because an earlier DoubleTrouble battle may have left the static
			// formation at "Shu".
			GameDirector.ActiveFormation = "Default";
			var battle = StartRun(new DoubleTroubleJadebox()).EnterBattle(new EnemyUnit());
			Assert.Equal("Default", GameDirector.ActiveFormation);
			// A plain EnemyUnit gets no second boss and no suppression, and Single() also checks
			// that only one enemy is present.
			Assert.Empty(battle.AllAliveEnemies.Single().StatusEffects);
		}

		[Fact]
		public void StrengthSuppression_HalvesAttacksUntilOneBossIsLeft()
		{
			var battle = StartRun(new DoubleTroubleJadebox()).EnterBattle(new Sanae());
			var sanae = battle.GetEnemyByRootIndex(0);
			battle.Damage(sanae, battle.Player, new DamageInfo(12, DamageType.Attack));
			battle.Damage(sanae, battle.Player, new DamageInfo(4, DamageType.Reaction));
			// Hp starts at 20: the 12-point attack is halved to 6, leaving 14, and the 4-point
			// reaction is not halved, leaving 10.
			Assert.Equal(10, battle.Player.Hp);
			battle.Damage(battle.Player, battle.GetEnemyByRootIndex(1), new DamageInfo(99, DamageType.Attack));
			battle.Damage(sanae, battle.Player, new DamageInfo(4, DamageType.Attack));
			// With the second boss dead, Sanae's 4-point attack lands in full: 10 - 4 = 6.
			Assert.Equal(6, battle.Player.Hp);
		}

		[Fact]
		public void StrengthSuppression_StaysWhileTheBattleIsEnding()
		{
			var battle = StartRun(new DoubleTroubleJadebox()).EnterBattle(new Sanae());
			// At 0 Hp the battle should end, and killing the other boss then must not take the
			// suppression off the boss that remains.
			battle.Player.Hp = 0;
			battle.Damage(battle.Player, battle.GetEnemyByRootIndex(1), new DamageInfo(99, DamageType.Attack));
			Assert.True(battle.GetEnemyByRootIndex(0).HasStatusEffect<StrengthSuppressionSe>());
		}

		[Fact]
		public void MillennialRevelation_DrawsToAFullHandAtTurnStartOnly()
		{
			var battle = StartRun(new MillennialRevelationJadebox()).EnterBattle(new EnemyUnit());
			for (var i = 0; i < 3; i++)
				battle.AddCardToHand(new NightMana1());
			for (var i = 0; i < 12; i++)
				battle.AddCardToDrawZone(new NightMana1(), DrawZoneTarget.Bottom);
			battle.StartPlayerTurn();
			// The hand holds 3 cards and the draw zone 12. The 5 turn draws give 8 in hand and 7
			// left, and the top-up to MaxHand 10 takes 2 more, leaving 5.
			Assert.Equal((10, 5), (battle.HandZone.Count, battle.DrawZone.Count));
			battle.Draw();
			battle.StartPlayerTurn();
			// With the hand full, neither the lone Draw nor a second turn start may move a card,
			// although the stub's Draw has no hand limit of its own.
			Assert.Equal((10, 5), (battle.HandZone.Count, battle.DrawZone.Count));
		}
	}
}
