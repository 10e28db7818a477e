/*
 * Defines the config for a jade box with the id RainbowCardsJadebox. It starts from the default
 * config and sets Value1 to ExtraCards, the group to TwoColorStart, and the mana to a single
 * Philosophy mana.
 */
using System.Collections.Generic;

using LBoL.Base;
using LBoL.ConfigData;

using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;

namespace PelreVia.JadeBoxes
{
    public sealed class RainbowCardsDef : JadeBoxTemplate
    {
        public const int ExtraCards = 1;
        public override IdContainer GetId()
        {
            return "RainbowCardsJadebox";
        }

        public override JadeBoxConfig MakeConfig()
        {
            var config = DefaultConfig();
            config.Value1 = ExtraCards;
            config.Group = new List<string>
            {
                "TwoColorStart"
            };
            config.Mana = ManaGroup.Single(ManaColor.Philosophy);

            return config;
        }

        public override LocalizationOption LoadLocalization()
        {
            return BepinexPlugin.jadeboxLoc.AddEntity(this);
        }
    }
}
