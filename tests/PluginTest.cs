// Starts the plug-in as BepInEx does before each test and destroys it after, so no patch outlives a test.
using BepInEx;
using BepInEx.Bootstrap;
using LBoL.Base;
using LBoL.Core;
using LBoL.Core.Units;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PelreVia.Tests
{
	public abstract class PluginTest : IDisposable
	{
		protected readonly BepinexPlugin plugin;

		protected PluginTest()
		{
			Chainloader.PluginInfos[PInfo.GUID] = new PluginInfo { Location = typeof(BepinexPlugin).Assembly.Location };
			plugin = new GameObject().AddComponent<BepinexPlugin>();
		}

		public void Dispose() => UnityEngine.Object.Destroy(plugin);

		protected static GameRunController StartRun(params JadeBox[] jadeBoxes) => StartSeededRun(0, jadeBoxes);

		/// <summary>A run whose player starts with White and whose starting exhibit gives Red.</summary>
		protected static GameRunController StartSeededRun(int seed, params JadeBox[] jadeBoxes) => new(new GameRunStartupParameters
		{
			Player = new PlayerUnit { Config = { InitialMana = ManaGroup.Single(ManaColor.White) } },
			InitExhibit = new Exhibit { BaseMana = ManaGroup.Single(ManaColor.Red) },
			JadeBoxes = jadeBoxes,
			Seed = seed,
		});
	}
}
