// Stand-in for the game (LBoL): its entity registry, a run, battles, cards and the start panel, as far as the mod reaches them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using LBoL.Base;
using LBoL.Base.Extensions;
using LBoL.ConfigData;
using LBoL.Core;
using LBoL.Core.Battle;
using LBoL.Core.Cards;
using LBoL.Core.Randoms;
using LBoL.Core.StatusEffects;
using LBoL.Core.Units;
using LBoL.Presentation.Units;
using LBoL.Presentation.UI.ExtraWidgets;
using LBoL.Presentation.UI.Widgets;
using UnityEngine;
using UnityEngine.UI;
using Yarn;

namespace LBoL.Base
{
	public enum ManaColor { Any, White, Blue, Black, Red, Green, Colorless, Philosophy }

	public struct ManaGroup
	{
		int[] counts;

		int[] Counts => counts ?? new int[8];

		public int Amount => Counts.Sum();

		public static ManaGroup Single(ManaColor color) => Of(color, 1);

		public static ManaGroup Anys(int amount) => Of(ManaColor.Any, amount);

		public static ManaGroup Philosophies(int amount) => Of(ManaColor.Philosophy, amount);

		static ManaGroup Of(ManaColor color, int amount)
		{
			var counts = new int[8];
			counts[(int)color] = amount;
			return new ManaGroup { counts = counts };
		}

		public static ManaGroup operator +(ManaGroup a, ManaGroup b) => new() { counts = a.Counts.Zip(b.Counts, (x, y) => x + y).ToArray() };

		public static ManaGroup operator -(ManaGroup a, ManaGroup b) => new() { counts = a.Counts.Zip(b.Counts, (x, y) => x - y).ToArray() };

		public static bool operator ==(ManaGroup a, ManaGroup b) => a.Counts.SequenceEqual(b.Counts);

		public static bool operator !=(ManaGroup a, ManaGroup b) => !(a == b);

		public override bool Equals(object obj) => obj is ManaGroup other && this == other;

		public override int GetHashCode() => Amount;
	}

	public enum DamageType { Attack, Reaction }

	public struct DamageInfo
	{
		public DamageInfo(float amount, DamageType damageType)
		{
			Amount = Damage = amount;
			DamageType = damageType;
		}

		public float Amount { get; }
		public float Damage { get; set; }
		public DamageType DamageType { get; }
	}

	public enum StatusEffectType { Positive, Negative }

	public enum StackType { None, Max }

	public enum DurationDecreaseTiming { Custom }

	[Flags]
	public enum Keyword : long { None = 0 }

	public enum UsRepeatableType { OncePerBattle, Unlimited }

	public enum DrawZoneTarget { Top, Bottom }

	public enum PuzzleFlag { TroubleSizing }

	public static class Singleton<T> where T : new()
	{
		public static T Instance { get; } = new();
	}
}

namespace LBoL.Base.Extensions
{
	public static class CollectionsExtensions
	{
		public static T Sample<T>(this IEnumerable<T> source, RandomGen rng)
		{
			var list = source.ToList();
			return list[rng.NextInt(0, list.Count - 1)];
		}
	}
}

namespace LBoL.ConfigData
{
	public abstract class EntityConfig
	{
		public string Id { get; set; }
	}

	public sealed class JadeBoxConfig : EntityConfig
	{
		public int Value1 { get; set; }
		public int Value2 { get; set; }
		public int Value3 { get; set; }
		public List<string> Group { get; set; } = new();
		public ManaGroup Mana { get; set; }
	}

	public sealed class StatusEffectConfig : EntityConfig
	{
		public StatusEffectConfig(int index, string id, int order, StatusEffectType type, bool isVerbose, bool isStackable,
			int? stackActionTriggerLevel, bool hasLevel, StackType levelStackType, bool hasDuration, StackType durationStackType,
			DurationDecreaseTiming durationDecreaseTiming, bool hasCount, StackType countStackType, StackType limitStackType,
			bool showPlusByLimit, Keyword keywords, IReadOnlyList<string> relativeEffects, string imageId, string vfx, string vfxLoop, string sfx)
		{
			Id = id;
			Type = type;
		}

		public StatusEffectType Type { get; }
	}

	public sealed class CardConfig : EntityConfig
	{
		public ManaGroup Mana { get; set; }

		public CardConfig Copy() => (CardConfig)MemberwiseClone();
	}

	public sealed class PlayerUnitConfig
	{
		public ManaGroup InitialMana { get; set; }
	}
}

namespace LBoL.Core
{
	/// <summary>The game's registry of entity types: its own, and those that plug-ins register.</summary>
	public static class Library
	{
		public sealed class Entry
		{
			public string Id;
			public EntityConfig Config;
			public IDictionary<string, string> Texts;
			public Sprite Sprite;
		}

		static readonly Dictionary<Type, Entry> entries = typeof(Library).Assembly.GetTypes()
			.Where(type => type.IsSubclassOf(typeof(GameEntity)) && !type.IsAbstract)
			.ToDictionary(type => type, type => new Entry { Id = type.Name });

		public static IEnumerable<Type> JadeBoxTypes => entries.Keys.Where(type => type.IsSubclassOf(typeof(JadeBox)));

		public static void Register(Type type, EntityConfig config, IDictionary<string, string> texts, Sprite sprite) =>
			entries[type] = new Entry { Id = config.Id, Config = config, Texts = texts, Sprite = sprite };

		public static Entry EntryOf(Type type) => entries.TryGetValue(type, out var entry) ? entry : new Entry { Id = type.Name };

		internal static T ConfigOf<T>(Type type) where T : EntityConfig, new()
		{
			var entry = EntryOf(type);
			return (T)(entry.Config ??= new T { Id = entry.Id });
		}
	}

	public abstract class GameEntity
	{
		readonly List<Action> unsubscribers = new();

		public string Id => Library.EntryOf(GetType()).Id;
		public string Name => Text("Name");
		public string Description => Text("Description");
		public GameRunController GameRun { get; internal set; }
		public BattleController Battle => GameRun?.Battle;

		string Text(string key) => Library.EntryOf(GetType()).Texts is { } texts && texts.TryGetValue(key, out var text) ? text : Id;

		public void NotifyActivating() { }

		protected void HandleBattleEvent<T>(GameEvent<T> gameEvent, Action<T> handler) where T : GameEventArgs
		{
			gameEvent.Handlers += handler;
			unsubscribers.Add(() => gameEvent.Handlers -= handler);
		}

		/// <summary>The reactor's actions run one by one, each before the reactor goes on.</summary>
		protected void ReactBattleEvent<T>(GameEvent<T> gameEvent, Func<T, IEnumerable<BattleAction>> reactor) where T : GameEventArgs =>
			HandleBattleEvent(gameEvent, args => Battle.React(reactor(args)));

		internal void Unsubscribe() => unsubscribers.ForEach(unsubscribe => unsubscribe());
	}

	public sealed class GameEvent<T> where T : GameEventArgs
	{
		internal Action<T> Handlers;

		internal void Execute(T args) => Handlers?.Invoke(args);
	}

	public class GameEventArgs { }

	public class UnitEventArgs : GameEventArgs
	{
		public Unit Unit { get; internal set; }
	}

	public class DieEventArgs : UnitEventArgs { }

	public class CardEventArgs : GameEventArgs
	{
		public Card Card { get; internal set; }
		public bool IsCanceled { get; private set; }

		public void CancelBy(GameEntity source) => IsCanceled = true;
	}

	public class DamageDealingEventArgs : GameEventArgs
	{
		public DamageInfo DamageInfo { get; set; }

		public void AddModifier(GameEntity modifier) { }
	}

	public abstract class JadeBox : GameEntity
	{
		protected JadeBox() => Config = Library.ConfigOf<JadeBoxConfig>(GetType());

		public JadeBoxConfig Config { get; }
		public int Value1 => Config.Value1;
		public int Value2 => Config.Value2;
		public int Value3 => Config.Value3;

		protected internal virtual void OnAdded() { }

		protected internal virtual void OnEnterBattle() { }
	}

	public class Exhibit : GameEntity
	{
		public ManaGroup? BaseMana { get; set; }
		public int Value1 { get; set; } = 1;

		protected internal virtual void OnAdded(PlayerUnit player) { }
	}

	public abstract class Adventure : GameEntity
	{
		protected internal virtual void InitVariables(IVariableStorage storage) { }
	}

	public class UltimateSkill : GameEntity
	{
		public int MaxPowerLevel { [MethodImpl(MethodImplOptions.NoInlining)] get; set; } = 3;
		public UsRepeatableType UsRepeatableType { get; set; }
	}

	public class GameRunStartupParameters
	{
		public PlayerUnit Player { get; set; }
		public Exhibit InitExhibit { get; set; }
		public IEnumerable<JadeBox> JadeBoxes { get; set; } = new JadeBox[0];
		public int Seed { get; set; }
	}

	public class GameRunController
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public GameRunController(GameRunStartupParameters startupParameters)
		{
			Player = startupParameters.Player;
			Player.GameRun = Player.Us.GameRun = this;
			EnemyBattleRng = new RandomGen(startupParameters.Seed);
			BaseMana = Player.Config.InitialMana + startupParameters.InitExhibit.BaseMana.Value;
			foreach (var jadeBox in startupParameters.JadeBoxes)
			{
				jadeBox.GameRun = this;
				JadeBoxes.Add(jadeBox);
				jadeBox.OnAdded();
			}
		}

		public int _stageIndex;

		public PlayerUnit Player { get; }
		public List<JadeBox> JadeBoxes { get; } = new();
		public ManaGroup BaseMana { get; private set; }
		public int RewardAndShopCardColorLimitFlag { get; set; }
		public int AdditionalRewardCardCount { get; set; }
		public RandomGen EnemyBattleRng { get; }
		public List<Card> BaseDeck { get; } = new();
		public BattleController Battle { get; private set; }

		public bool HasJadeBox<T>() where T : JadeBox => JadeBoxes.OfType<T>().Any();

		public void GainBaseMana(ManaGroup mana) => BaseMana += mana;

		public void LoseBaseMana(ManaGroup mana) => BaseMana -= mana;

		public void GainExhibit(Exhibit exhibit)
		{
			exhibit.GameRun = this;
			exhibit.OnAdded(Player);
		}

		public void EnterAdventure(Adventure adventure, IVariableStorage storage)
		{
			adventure.GameRun = this;
			adventure.InitVariables(storage);
		}

		/// <summary>Each jadebox enters the battle, then BattleStarting is raised.</summary>
		public BattleController EnterBattle(params EnemyUnit[] enemies)
		{
			Battle = new BattleController(this, enemies);
			JadeBoxes.ForEach(jadeBox => jadeBox.OnEnterBattle());
			Battle.BattleStarting.Execute(new GameEventArgs());
			return Battle;
		}

		/// <summary>Picks up to count different cards of the game's card pool that pass filter.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Card[] RollCards(RandomGen rng, CardWeightTable weightTable, int count, ManaGroup? manaLimit, bool colorLimit, bool applyFactors,
			bool battleRolling, bool ensureCount, Predicate<CardConfig> filter)
		{
			var pool = typeof(Card).Assembly.GetTypes()
				.Where(type => type.IsSubclassOf(typeof(Card)) && !type.IsAbstract && (filter == null || filter(Library.ConfigOf<CardConfig>(type))))
				.ToList();
			var cards = new List<Card>();
			while (cards.Count < count && pool.Count > 0)
			{
				var type = pool.Sample(rng);
				pool.Remove(type);
				cards.Add((Card)Activator.CreateInstance(type));
			}
			return cards.ToArray();
		}
	}
}

namespace LBoL.Core.Randoms
{
	public class RandomGen
	{
		readonly Random random;

		public RandomGen(int seed) => random = new Random(seed);

		public int NextInt(int min, int max) => random.Next(min, max + 1);
	}

	public class CardWeightTable { }
}

namespace LBoL.Core.Units
{
	public abstract class Unit : GameEntity
	{
		readonly List<StatusEffect> statusEffects = new();

		public int Hp { get; set; } = 20;
		public bool IsAlive => Hp > 0;
		public object View { get; internal set; }
		public IReadOnlyList<StatusEffect> StatusEffects => statusEffects;
		public GameEvent<DamageDealingEventArgs> DamageDealing { get; } = new();

		public bool HasStatusEffect<T>() where T : StatusEffect => statusEffects.OfType<T>().Any();

		internal void AddStatusEffect(StatusEffect effect, int? level)
		{
			effect.Owner = this;
			effect.GameRun = GameRun;
			effect.Level = level ?? 0;
			// Every apply adds a new effect here, even of a type the unit already has; the game
			// stacks a stackable effect onto the one already present.
			statusEffects.Add(effect);
			effect.OnAdded(this);
		}

		internal void RemoveStatusEffect(StatusEffect effect)
		{
			statusEffects.Remove(effect);
			effect.Unsubscribe();
		}
	}

	public class PlayerUnit : Unit
	{
		public PlayerUnitConfig Config { get; } = new();
		public UltimateSkill Us { get; } = new();
		public GameEvent<UnitEventArgs> TurnStarting { get; } = new();
		public GameEvent<UnitEventArgs> TurnStarted { get; } = new();
	}

	public class EnemyUnit : Unit
	{
		public int RootIndex { get; internal set; }
	}
}

namespace LBoL.Core.StatusEffects
{
	public abstract class StatusEffect : GameEntity
	{
		public Unit Owner { get; internal set; }
		public int Level { get; set; }
		public bool ShowCount { get; set; } = true;

		protected internal virtual void OnAdded(Unit unit) { }

		protected void HandleOwnerEvent<T>(GameEvent<T> gameEvent, Action<T> handler) where T : GameEventArgs =>
			HandleBattleEvent(gameEvent, handler);

		protected void ReactOwnerEvent<T>(GameEvent<T> gameEvent, Func<T, IEnumerable<BattleAction>> reactor) where T : GameEventArgs =>
			ReactBattleEvent(gameEvent, reactor);
	}

	public sealed class Servant : StatusEffect { }
}

namespace LBoL.Core.Cards
{
	public abstract class Card : GameEntity
	{
		protected Card() => Config = Library.ConfigOf<CardConfig>(GetType());

		public CardConfig Config { get; set; }
	}

	public abstract class ManaFreezer : Card
	{
		public int FreezeTimes { get; set; } = 2;
		public int FreezeLevel { [MethodImpl(MethodImplOptions.NoInlining)] get => 4; }
	}

	public sealed class NightMana1 : ManaFreezer { }

	public sealed class NightMana2 : ManaFreezer { }

	public sealed class NightMana3 : ManaFreezer { }

	public sealed class NightMana4 : ManaFreezer { }
}

namespace LBoL.Core.Battle
{
	public abstract class BattleAction
	{
		protected internal abstract void Execute(BattleController battle);
	}

	public class BattleController
	{
		readonly List<EnemyUnit> enemies = new();

		internal BattleController(GameRunController gameRun, IEnumerable<EnemyUnit> enemies)
		{
			GameRun = gameRun;
			foreach (var enemy in enemies)
				Join(enemy, this.enemies.Count);
		}

		public GameRunController GameRun { get; }
		public PlayerUnit Player => GameRun.Player;
		public IEnumerable<EnemyUnit> AllAliveEnemies => enemies.Where(enemy => enemy.IsAlive);
		public bool BattleShouldEnd => !Player.IsAlive || !AllAliveEnemies.Any();
		public GameEvent<GameEventArgs> BattleStarting { get; } = new();
		public GameEvent<UnitEventArgs> EnemySpawned { get; } = new();
		public GameEvent<DieEventArgs> EnemyDied { get; } = new();
		public GameEvent<CardEventArgs> Predraw { get; } = new();
		public int DrawCardCount { get; set; } = 5;
		public int MaxHand { get; set; } = 10;
		public List<Card> HandZone { get; } = new();
		public List<Card> DrawZone { get; } = new();
		public List<Card> DiscardZone { get; } = new();
		public List<Card> ExileZone { get; } = new();
		public List<Card> FollowArea { get; } = new();

		public EnemyUnit GetEnemyByRootIndex(int rootIndex) => AllAliveEnemies.FirstOrDefault(enemy => enemy.RootIndex == rootIndex);

		internal void React(IEnumerable<BattleAction> actions)
		{
			foreach (var action in actions)
				action.Execute(this);
		}

		internal void Spawn(EnemyUnit enemy, int rootIndex)
		{
			Join(enemy, rootIndex);
			EnemySpawned.Execute(new UnitEventArgs { Unit = enemy });
		}

		void Join(EnemyUnit enemy, int rootIndex)
		{
			enemy.RootIndex = rootIndex;
			enemy.GameRun = GameRun;
			enemy.View = new GameObject(enemy.Id).AddComponent<UnitView>();
			enemies.Add(enemy);
		}

		/// <summary>TurnStarting, then DrawCardCount draws, then TurnStarted.</summary>
		public void StartPlayerTurn()
		{
			var args = new UnitEventArgs { Unit = Player };
			Player.TurnStarting.Execute(args);
			for (var i = 0; i < DrawCardCount; i++)
				Draw();
			Player.TurnStarted.Execute(args);
		}

		/// <summary>Draws the top card unless a Predraw handler cancels it.</summary>
		public void Draw()
		{
			// An empty draw zone ends the draw here; the game first shuffles the discard zone into
			// it.
			if (DrawZone.Count == 0)
				return;
			var args = new CardEventArgs { Card = DrawZone[0] };
			Predraw.Execute(args);
			if (args.IsCanceled)
				return;
			DrawZone.RemoveAt(0);
			HandZone.Add(args.Card);
		}

		/// <summary>The source's DamageDealing may change the damage; an enemy left at 0 hp dies.</summary>
		public void Damage(Unit source, Unit target, DamageInfo damageInfo)
		{
			var args = new DamageDealingEventArgs { DamageInfo = damageInfo };
			source.DamageDealing.Execute(args);
			// Damage goes straight to Hp here; the game first takes it from the target's block.
			target.Hp -= (int)args.DamageInfo.Damage;
			if (target is EnemyUnit enemy && !enemy.IsAlive)
				EnemyDied.Execute(new DieEventArgs { Unit = enemy });
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddCardToHand(Card card, bool revealOnDrawing = false) => Join(card, HandZone, HandZone.Count);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddCardToDrawZone(Card card, DrawZoneTarget target) => Join(card, DrawZone, target == DrawZoneTarget.Top ? 0 : DrawZone.Count);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddCardToDiscard(Card card) => Join(card, DiscardZone, DiscardZone.Count);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddCardToExile(Card card) => Join(card, ExileZone, ExileZone.Count);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddCardToFollowArea(Card card) => Join(card, FollowArea, FollowArea.Count);

		void Join(Card card, List<Card> zone, int index)
		{
			card.GameRun = GameRun;
			zone.Insert(index, card);
		}
	}
}

namespace LBoL.Core.Battle.BattleActions
{
	public sealed class ApplyStatusEffectAction<TEffect> : BattleAction where TEffect : StatusEffect, new()
	{
		readonly Unit target;
		readonly int? level;

		public ApplyStatusEffectAction(Unit target, int? level = null, int? duration = null, int? count = null, int? limit = null,
			float occupationTime = 0f, bool startAutoDecreasing = true)
		{
			this.target = target;
			this.level = level;
		}

		protected internal override void Execute(BattleController battle) => target.AddStatusEffect(new TEffect(), level);
	}

	public sealed class RemoveStatusEffectAction : BattleAction
	{
		readonly StatusEffect effect;

		public RemoveStatusEffectAction(StatusEffect effect, bool occupy) => this.effect = effect;

		protected internal override void Execute(BattleController battle) => effect.Owner.RemoveStatusEffect(effect);
	}

	public sealed class SpawnEnemyAction : BattleAction
	{
		readonly Type enemyType;
		readonly int rootIndex;

		public SpawnEnemyAction(EnemyUnit spawner, Type enemyType, int rootIndex, float occupationTime, float fadeInDelay, bool isServant)
		{
			this.enemyType = enemyType;
			this.rootIndex = rootIndex;
		}

		protected internal override void Execute(BattleController battle) => battle.Spawn((EnemyUnit)Activator.CreateInstance(enemyType), rootIndex);
	}
}

namespace LBoL.EntityLib.Adventures
{
	public sealed class Debut : Adventure
	{
		protected internal override void InitVariables(IVariableStorage storage) => storage.SetValue("$twoColorStart", false);
	}
}

namespace LBoL.EntityLib.Exhibits.Adventure
{
	/// <summary>Gaining it raises the ultimate skill's cap by Value1.</summary>
	public sealed class JuanzengZhengming : Exhibit
	{
		protected internal override void OnAdded(PlayerUnit player) => player.Us.MaxPowerLevel += Value1;
	}
}

namespace LBoL.EntityLib.EnemyUnits.Character
{
	public sealed class Sanae : EnemyUnit { }

	public sealed class Junko : EnemyUnit { }

	public sealed class Remilia : EnemyUnit { }
}

namespace LBoL.EntityLib.StatusEffects.Basic
{
	public sealed class Electric : StatusEffect { }
}

namespace LBoL.Presentation
{
	/// <summary>Dialogue variables, kept in memory.</summary>
	public class InMemoryVariableStorage : IVariableStorage
	{
		readonly Dictionary<string, object> variables = new();

		public void SetValue(string variableName, bool boolValue) => variables[variableName] = boolValue;

		public bool TryGetValue<T>(string variableName, out T result)
		{
			result = variables.TryGetValue(variableName, out var value) ? (T)value : default;
			return value != null;
		}
	}
}

namespace LBoL.Presentation.Units
{
	public class UnitView : MonoBehaviour { }

	public class Formation
	{
		public Formation(params Vector3[] positions) => enemyLocations = positions.Select(position =>
		{
			var location = new GameObject().transform;
			location.position = position;
			return location;
		}).ToList();

		public List<Transform> enemyLocations;
	}

	public class GameDirector
	{
		public static string ActiveFormation { get; set; } = "Default";

		public Dictionary<string, Formation> Formations { get; } = new()
		{
			["Shu"] = new Formation(new Vector3(3f, 1f, 0f), new Vector3(6f, -1f, 0f), new Vector3(9f, 0f, 0f)),
		};
	}
}

namespace LBoL.Presentation.UI
{
	public abstract class UiPanel : MonoBehaviour { }
}

namespace LBoL.Presentation.UI.Panels
{
	/// <summary>Builds a toggle for each registered jadebox and for each puzzle flag.</summary>
	public class StartGamePanel : LBoL.Presentation.UI.UiPanel
	{
		public Dictionary<string, JadeBoxToggle> _jadeBoxToggles;
		public Dictionary<PuzzleFlag, PuzzleToggle> _puzzleToggles;

		private void Awake()
		{
			_jadeBoxToggles = Library.JadeBoxTypes.ToDictionary(type => Library.EntryOf(type).Id,
				type => new JadeBoxToggle { JadeBox = (JadeBox)Activator.CreateInstance(type), Toggle = new Toggle() });
			_puzzleToggles = Enum.GetValues(typeof(PuzzleFlag)).Cast<PuzzleFlag>().ToDictionary(flag => flag, flag => new PuzzleToggle { Toggle = new Toggle() });
		}
	}
}

namespace LBoL.Presentation.UI.Widgets
{
	public class JadeBoxToggle
	{
		public JadeBox JadeBox { get; set; }
		public Toggle Toggle { get; set; }
		public bool IsOn => Toggle.isOn;
	}
}

namespace LBoL.Presentation.UI.ExtraWidgets
{
	public class PuzzleToggle
	{
		public Toggle Toggle { get; set; }
	}
}
