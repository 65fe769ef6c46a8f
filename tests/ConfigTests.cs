/*
 * xUnit tests of MixedGenderCompanionsConfig and NamingOptionStringifier. They cover upgrading a
 * KnownCultures list into per-culture settings, deciding which cultures are handled and at what
 * ratio, falling back to defaults on a broken file, and the display text of each naming option.
 */
using System.IO;
using System.Linq;
using Renvarix.Utility;
using TaleWorlds.CampaignSystem;
using Xunit;

namespace MixedGenderCompanions.Tests
{
    public class ConfigTests : ModTest
    {
        [Fact]
        public void UpgradeFillsThePerCultureSettingsAndSaves()
        {
            // In "a;;b" the empty entry between separators is dropped, which leaves two cultures
            // at the default ratio of 0.5. The reread below shows that Upgrade also saves the
            // file.
            var config = new MixedGenderCompanionsConfig { KnownCultures = "a;;b" };

            config.Upgrade();

            Assert.Equal(new[] { "a", "b" }, config.CultureSettings.Select(c => c.Culture));
            Assert.All(config.CultureSettings, c => Assert.Equal(0.5, c.Ratio));
            Assert.Equal(2, Serializer.Deserialize<MixedGenderCompanionsConfig>(PathProvider.ConfigFilePath).CultureSettings.Count);
        }

        [Fact]
        public void ShouldDoCultureAndRatioForCharacterCulture()
        {
            var config = new MixedGenderCompanionsConfig { FemaleRatio = 0.3, CultureSettings = new() };
            config.CultureSettings.AddOrUpdate("empire", 0.8);
            config.CultureSettings.AddOrUpdate("off", 0.01);
            var empire = new CultureObject { StringId = "empire" };

            // While DoAllCultures keeps its default, every culture is handled, and even empire,
            // set to 0.8, gets the global 0.3.
            Assert.True(config.ShouldDoCulture("unknown"));
            Assert.Equal(0.3, config.RatioForCharacterCulture(Character("c", true, empire)));

            config.DoAllCultures = false;
            Assert.True(config.ShouldDoCulture("empire"));
            // A culture listed in the settings can still be reported as not handled: "off" at 0.01
            // gives false.
            Assert.False(config.ShouldDoCulture("off"));
            Assert.False(config.ShouldDoCulture("unknown"));
            Assert.Equal(0.8, config.RatioForCharacterCulture(Character("c", true, empire)));
            // Both an unlisted culture and a character without a culture fall back to the global
            // FemaleRatio of 0.3.
            Assert.Equal(0.3, config.RatioForCharacterCulture(Character("c", true, new CultureObject { StringId = "unknown" })));
            Assert.Equal(0.3, config.RatioForCharacterCulture(Character("c", true)));
        }

        [Fact]
        public void ABrokenConfigFileGivesTheDefaults()
        {
            // Truncated XML fails to parse; LoadFromFile must then give the defaults (ratio 0.5,
            // 16 cultures) and write a readable file back.
            File.WriteAllText(PathProvider.ConfigFilePath, "<MixedGenderCompanionsConfig><FemaleRatio>many");

            var config = MixedGenderCompanionsConfig.LoadFromFile();

            Assert.Equal(0.5, config.FemaleRatio);
            Assert.Equal(16, config.CultureSettings.Count);
            Assert.NotNull(Serializer.Deserialize<MixedGenderCompanionsConfig>(PathProvider.ConfigFilePath));
        }

        [Fact]
        public void NamingOptionStringifierNamesEachOption()
        {
            Assert.Equal("Genderize where possible", NamingOptionStringifier.ToString(NamingOption.Genderize));
            Assert.Equal("Add (F) at the end", NamingOptionStringifier.ToString(NamingOption.AddSuffix));
            Assert.Equal("Leave as-is", NamingOptionStringifier.ToString(NamingOption.Untouched));
            // A value outside the enum gives "Unknown" followed by its number.
            Assert.Equal("Unknown 7", NamingOptionStringifier.ToString((NamingOption)7));
        }
    }
}
