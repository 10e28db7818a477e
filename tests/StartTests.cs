/*
 * Verifies plugin startup and shutdown using the plugin instance that PluginTest creates. Awake is
 * expected to register the jadeboxes and the status effect with their configs, apply patches owned
 * by the plugin GUID, and turn on the watermark only when its plugin is loaded. OnDestroy is
 * expected to remove the patches. Texts and the sprite are expected to load from the shipped
 * files.
 */
using AddWatermark;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using LBoL.Base;
using LBoL.ConfigData;
using LBoL.Core;
using PelreVia.JadeBoxes;
using UnityEngine;
using Xunit;

namespace PelreVia.Tests
{
	public class StartTests : PluginTest
	{
		[Fact]
		public void Awake_RegistersEntitiesWithTheirConfigsAndAppliesPatches()
		{
			var thunderlord = (JadeBoxConfig)Library.EntryOf(typeof(ThunderlordJadebox)).Config;
			Assert.Equal((2, 1, 3), (thunderlord.Value1, thunderlord.Value2, thunderlord.Value3));
			var rainbow = (JadeBoxConfig)Library.EntryOf(typeof(RainbowCardsJadebox)).Config;
			Assert.Equal(("RainbowCardsJadebox", 1, ManaGroup.Single(ManaColor.Philosophy)), (rainbow.Id, rainbow.Value1, rainbow.Mana));
			Assert.Equal(new[] { "TwoColorStart" }, rainbow.Group);
			var suppression = (StatusEffectConfig)Library.EntryOf(typeof(StrengthSuppressionSe)).Config;
			Assert.Equal(("StrengthSuppressionSe", StatusEffectType.Negative), (suppression.Id, suppression.Type));
			// Counts every jadebox type known to the Library, not only this plugin's types.
			Assert.Equal(7, Library.JadeBoxTypes.Count());
			// Counts only patched methods whose patch info lists this plugin's GUID as an owner.
			Assert.Equal(12, Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains(PInfo.GUID)));
		}

		[Fact]
		public void Awake_ActivatesTheWatermarkOnlyWhenItsPluginIsLoaded()
		{
			// API.Active is reset first, so any true value afterwards must come from the second
			// Awake.
			API.Active = false;
			new GameObject().AddComponent<BepinexPlugin>();
			Assert.False(API.Active);
			// A blank PluginInfo under the watermark id is enough to count as loaded. It is
			// removed right after so later tests do not see it.
			Chainloader.PluginInfos["neo.lbol.tools.watermark"] = new PluginInfo();
			new GameObject().AddComponent<BepinexPlugin>();
			Chainloader.PluginInfos.Remove("neo.lbol.tools.watermark");
			Assert.True(API.Active);
		}

		[Fact]
		public void OnDestroy_RemovesThePatches()
		{
			UnityEngine.Object.Destroy(plugin);
			// With the patches gone, RustyBattery no longer lowers the cap, so the run keeps 3
			// instead of the patched 2.
			Assert.Equal(3, StartRun(new RustyBatteryJadebox()).Player.Us.MaxPowerLevel);
		}

		[Fact]
		public void TextsAndSprite_ComeFromTheShippedFiles()
		{
			var highlander = new HighlanderJadebox();
			Assert.Equal("Highlander", highlander.Name);
			// Only the start of the description is checked, so changes later in the text still
			// pass.
			Assert.StartsWith("Cards offered outside battle", highlander.Description);
			var suppression = Library.EntryOf(typeof(StrengthSuppressionSe));
			Assert.Equal("Strength Suppression", suppression.Texts["Name"]);
			Assert.Equal("StrengthSuppressionSe.png", suppression.Sprite.name);
		}
	}
}
