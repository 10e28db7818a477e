/*
 * Gives Electric to both sides in each battle, scaled by act. The definition stores the player
 * multiplier, enemy multiplier and cap as Value1, Value2 and Value3. On entering battle, the jade
 * box subscribes to the battle start and enemy spawn events. Enemies alive at the start get
 * Electric from the first handler and any spawned later from the second, both with the same enemy
 * amount.
 */
using System;
using System.Collections.Generic;
using LBoL.ConfigData;
using LBoL.Core;
using LBoL.Core.Battle;
using LBoL.Core.Battle.BattleActions;
using LBoL.EntityLib.StatusEffects.Basic;
using LBoLEntitySideloader;
using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;

namespace PelreVia.JadeBoxes
{
	public sealed class ThunderlordDef : JadeBoxTemplate
	{
		const int PlayerBuffMultiplier = 2;
		const int EnemyBuffMultiplier = 1;
		const int BuffCap = 3;

		public override IdContainer GetId()
		{
			return nameof(ThunderlordJadebox);
		}

		public override JadeBoxConfig MakeConfig()
		{
			JadeBoxConfig config = DefaultConfig();
			config.Value1 = PlayerBuffMultiplier;
			config.Value2 = EnemyBuffMultiplier;
			config.Value3 = BuffCap;
			return config;
		}

		public override LocalizationOption LoadLocalization()
		{
			return BepinexPlugin.jadeboxLoc.AddEntity(this);
		}
	}

	[EntityLogic(typeof(ThunderlordDef))]
	public sealed class ThunderlordJadebox : JadeBox
	{
		protected override void OnEnterBattle()
		{
			// Handlers are registered per battle, so a battle entered without this hook gives no
			// Electric.
			ReactBattleEvent(Battle.BattleStarting, OnBattleStarting);
			ReactBattleEvent(Battle.EnemySpawned, OnEnemySpawned);
		}

		private int GetBuffLevel(int actNum)
		{
			// Clamps the act number to Value3. For example, stage index 4 gives act 5, capped to
			// 3, so the player gets 2×3=6 Electric and each enemy 1×3=3.
			return Math.Min(actNum, Value3);
		}

		private IEnumerable<BattleAction> OnBattleStarting(GameEventArgs args)
		{
			NotifyActivating();
			// Turns the zero-based stage index into a one-based act number.
			var actNum = GameRun._stageIndex + 1;
			yield return new ApplyStatusEffectAction<Electric>(Battle.Player, Value1 * GetBuffLevel(actNum));
			foreach (var enemy in Battle.AllAliveEnemies)
			{
				yield return new ApplyStatusEffectAction<Electric>(enemy, Value2 * GetBuffLevel(actNum));
			}
		}

		private IEnumerable<BattleAction> OnEnemySpawned(UnitEventArgs args)
		{
			NotifyActivating();
			var actNum = GameRun._stageIndex + 1;
			yield return new ApplyStatusEffectAction<Electric>(args.Unit, Value2 * GetBuffLevel(actNum));
		}
	}
}
