/*
 * Adds a jade box for battles whose first enemy is one of three listed bosses: it spawns a
 * different boss from the same list beside that enemy and weakens both until only one is left. At
 * battle start the handler checks root index 0 and picks the partner with the run's enemy-battle
 * RNG. It then switches the active formation, spawns the partner, and walks every formation slot
 * to apply StrengthSuppressionSe and slide each unit's view to its slot. The status effect halves
 * its owner's attack damage and removes itself once exactly one non-Servant boss from AllBosses is
 * left alive.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BepInEx;
using LBoL.Base;
using LBoL.Base.Extensions;
using LBoL.Core;
using LBoL.Core.Battle;
using LBoL.Core.Battle.BattleActions;
using LBoL.Core.Units;
using LBoL.EntityLib.EnemyUnits.Character;
using LBoL.Presentation.Units;
using LBoL.Core.StatusEffects;
using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;
using LBoL.ConfigData;
using DG.Tweening;
using LBoLEntitySideloader.Utils;
using UnityEngine;

namespace PelreVia.JadeBoxes
{
    public sealed class DoubleTroubleDef : JadeBoxTemplate
    {
        public override IdContainer GetId()
        {
            return nameof(DoubleTroubleJadebox);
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

    [EntityLogic(typeof(DoubleTroubleDef))]
    public sealed class DoubleTroubleJadebox : JadeBox
    {
        /// <summary>
        /// This list decides whether the jade box fires and is also used by StrengthSuppressionSe
        /// to count the remaining bosses, so a type added here counts on both sides.
        /// </summary>
        public static readonly Type[] AllBosses = new Type[]
        {
            typeof(Sanae),
            typeof(Junko),
            typeof(Remilia),
        };

        protected override void OnEnterBattle()
        {
            ReactBattleEvent(Battle.BattleStarting, OnBattleStarting);
        }

        IEnumerable<BattleAction> OnBattleStarting(GameEventArgs args)
        {
            var rootEnemy = this.Battle.GetEnemyByRootIndex(0);
            if (rootEnemy == null)
                yield break;

            var rootEnemyType = rootEnemy.GetType();

            // Any other opening enemy leaves the battle untouched, so the status effect is never
            // applied in ordinary fights.
            if (!AllBosses.Contains(rootEnemyType))
                yield break;

            NotifyActivating();

            // Set before the spawn and read back below to look up slot positions, so both steps
            // use the same formation entry.
            GameDirector.ActiveFormation = "Shu";

            // Excluding the root's type keeps the pair distinct; for example, with Junko as root
            // the sample is drawn from Sanae and Remilia only.
            var spawnBoss = AllBosses.Where((boss) => boss != rootEnemyType).Sample(GameRun.EnemyBattleRng);

            yield return new SpawnEnemyAction(rootEnemy, spawnBoss, 1, 0f, 0.3f, false);

            var formation = Singleton<GameDirector>.Instance.Formations[GameDirector.ActiveFormation];

            // Null slots are skipped, so a formation with more locations than living enemies still
            // works. The tween is not yielded, so units glide for 0.8 seconds while later actions
            // go on.
            for (int i = 0; i < formation.enemyLocations.Count; i++)
            {
                var enemy = Battle.GetEnemyByRootIndex(i);
                if (enemy == null)
                    continue;

                yield return new ApplyStatusEffectAction<StrengthSuppressionSe>(enemy, null, null, null, null, 0f, true);

                if (enemy.View is UnitView view)
                    view.transform.DOMove(formation.enemyLocations[i].transform.position, 0.8f).SetEase(Ease.OutQuad);
            }
        }
    }

    public sealed class StrengthSuppressionDef : StatusEffectTemplate
    {
        public override IdContainer GetId()
        {
            return nameof(StrengthSuppressionSe);
        }

        public override StatusEffectConfig MakeConfig()
        {
            return new StatusEffectConfig(
                0, "", 8, StatusEffectType.Negative, false, false, null,
                false, StackType.None, false, StackType.None,
                default(DurationDecreaseTiming), false, StackType.Max, StackType.Max,
                false, Keyword.None, new List<string>(), null, "DebuffBlack", "DebuffBlack", "Debuff"
            );
        }

        public override LocalizationOption LoadLocalization()
        {
            return BepinexPlugin.seLoc.AddEntity(this);
        }

        public override Sprite LoadSprite()
        {
            return ResourceLoader.LoadSprite((string)GetId() + ".png", BepinexPlugin.directorySource);
        }
    }

    [EntityLogic(typeof(StrengthSuppressionDef))]
    public sealed class StrengthSuppressionSe : StatusEffect
    {
	    protected override void OnAdded(Unit unit)
        {
            ShowCount = false;
            HandleOwnerEvent(unit.DamageDealing, OnDamageDealing);
            ReactOwnerEvent(Battle.EnemyDied, OnEnemyDied);
        }

        void OnDamageDealing(DamageDealingEventArgs args)
        {
            var damageInfo = args.DamageInfo;
            if (damageInfo.DamageType == DamageType.Attack)
            {
                // Scales from Amount rather than the current Damage; for example, an attack with
                // Amount 12 deals 6. Damage of any other type is left as is.
                damageInfo.Damage = damageInfo.Amount * 0.5f;
                args.DamageInfo = damageInfo;
                args.AddModifier(this);
            }
        }
        IEnumerable<BattleAction> OnEnemyDied(DieEventArgs args)
        {
            // Once the battle is ending, no removal is queued.
            if (Battle.BattleShouldEnd)
                yield break;

            // Units carrying Servant are left out of the count. The effect removes itself only
            // when the count of living listed bosses is exactly one, not when it reaches zero.
            if (1 == Battle.AllAliveEnemies.Where((e)=>!e.HasStatusEffect<Servant>() && DoubleTroubleJadebox.AllBosses.Contains(e.GetType())).Count())
            {
                yield return new RemoveStatusEffectAction(this, true);   
            }
        }
    }
}
