/*
 * xUnit tests that run the mod's Core through the hooks the game calls and check what they leave
 * behind. They cover the config written on load, the message shown at the main menu, the cultures
 * recorded at campaign start, and the gender of companions made by UrbanCharactersCampaignBehavior
 * afterwards. The campaign tests save a config with SaveConfig and build a game from template
 * characters with NewGame. They start it with StartCampaign before any companion is made, so the
 * companions follow that config.
 */
using System;
using System.IO;
using System.Linq;
using Renvarix.Utility;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using Xunit;

namespace MixedGenderCompanions.Tests
{
    public class CoreTests : ModTest
    {
        [Fact]
        public void LoadWritesTheConfigWithItsDefaults()
        {
            // OnSubModuleLoad is protected, so Call reaches it by name.
            Call(new Core(), "OnSubModuleLoad");

            var config = Serializer.Deserialize<MixedGenderCompanionsConfig>(PathProvider.ConfigFilePath);
            Assert.Equal(0.5, config.FemaleRatio);
            Assert.True(config.Enabled);
            Assert.Equal(config.KnownCulturesList, config.CultureSettings.Select(c => c.Culture));
            Assert.All(config.CultureSettings, c => Assert.Equal(0.5, c.Ratio));
        }

        [Fact]
        public void MainMenuShowsTheLoadedMessage()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Call(new Core(), "OnBeforeInitialModuleScreenSetAsRoot");
            }
            finally
            {
                // The restore sits in finally so that a throwing hook does not leave Console.Out
                // redirected for later tests.
                Console.SetOut(console);
            }

            Assert.Contains("Loaded Mixed Gender Companions 1.0.0.0", output.ToString());
        }

        [Theory]
        [InlineData(1.0)]
        [InlineData(0.0)]
        [InlineData(0.5)]
        public void CampaignStartRecordsCulturesAndCompanionsFollowTheRatio(double ratio)
        {
            SaveConfig(c => c.FemaleRatio = ratio);
            var templates = new[] { Character("m1", false), Character("f1", true), Character("m2", false), Character("f2", true) };

            StartCampaign(NewGame(templates));

            var config = MixedGenderCompanionsConfig.LoadFromFile();
            // Starting the campaign records both cultures. empire keeps 0.5, while newland is
            // expected at 0.
            Assert.Equal("empire;newland", config.KnownCultures);
            Assert.Equal(0.5, config.CultureSettings.Single(c => c.Culture == "empire").Ratio);
            Assert.Equal(0, config.CultureSettings.Single(c => c.Culture == "newland").Ratio);

            // Made from templates of the gender that the ratio wants less of, so the patch must swap.
            var town = new UrbanCharactersCampaignBehavior(templates);
            for (var i = 0; i < 9; i++)
            {
                // Every companion uses the template of the gender the ratio wants fewer of: f1
                // when the ratio is below 0.5, m1 otherwise.
                town.CreateCompanion(templates[ratio < 0.5 ? 1 : 0]);
            }
            var women = town.Companions.Count(c => c.IsFemale);
            if (ratio == 0.5)
            {
                // At 0.5 the nine companions must split 4/5 or 5/4. For example, 4 women against 5
                // men gives -1.
                Assert.InRange(women - (9 - women), -1, 1);
            }
            else
            {
                // 9 * ratio is exact for 0 and 1, giving 0 or 9 women compared with the int count.
                Assert.Equal(9 * ratio, women);
            }
        }

        [Fact]
        public void FallsBackToATemplateInPlayWhenNoneOfTheWantedGenderIsFree()
        {
            SaveConfig(c => c.FemaleRatio = 1);
            var female = Character("f", true);
            var male = Character("m", false);
            StartCampaign(NewGame(female, male));
            var town = new UrbanCharactersCampaignBehavior(new[] { female, male });

            town.CreateCompanion(female);
            // Making f's HeroObject the first companion puts the only female template in play.
            // With a ratio of 1, the male template is then still swapped, and f is reused.
            female.HeroObject = town.Companions[0];
            town.CreateCompanion(male);

            Assert.Same(female, town.Companions[1].Template);
        }

        [Fact]
        public void KeepsTheTemplateWhenNoneOfTheWantedGenderExists()
        {
            SaveConfig(c => c.FemaleRatio = 1);
            var male = Character("m", false);
            StartCampaign(NewGame(male));
            var town = new UrbanCharactersCampaignBehavior(new[] { male });

            // No female template exists, so the male template is kept.
            town.CreateCompanion(male);

            Assert.Same(male, town.Companions[0].Template);
        }

        [Fact]
        public void UninstallLeavesCompanionsAsMade()
        {
            // With Uninstall set, the test expects no swap and no change to the __mtg_companion
            // hero, yet the cultures are still recorded.
            SaveConfig(c => { c.FemaleRatio = 1; c.Uninstall = true; });
            var female = Character("f", true);
            var male = Character("m", false);
            var mtg = new Hero(Character("f__mtg_companion", true));
            StartCampaign(NewGame(female, male, mtg));
            var town = new UrbanCharactersCampaignBehavior(new[] { female, male });

            town.CreateCompanion(male);

            Assert.False(town.Companions[0].IsFemale);
            Assert.Equal("f__mtg_companion", mtg.Template.StringId);
            Assert.Equal("empire;newland", MixedGenderCompanionsConfig.LoadFromFile().KnownCultures);
        }

        [Fact]
        public void AnMGTHeroWhoseTemplateIsGoneKeepsItAndTheRestOfTheStartRuns()
        {
            SaveConfig(c => c.FemaleRatio = 1);
            var female = Character("f", true);
            var male = Character("m", false);
            // No character is named gone, so this hero keeps its template. The later hero is still
            // mapped back to f, and the swap still happens.
            var gone = new Hero(Character("gone__mtg_companion", true));
            var mtg = new Hero(Character("f__mtg_companion", true));
            StartCampaign(NewGame(female, male, gone, mtg));
            var town = new UrbanCharactersCampaignBehavior(new[] { female, male });

            town.CreateCompanion(male);

            Assert.Equal("gone__mtg_companion", gone.Template.StringId);
            Assert.Same(female, mtg.Template);
            Assert.True(town.Companions[0].IsFemale);
        }

        [Fact]
        public void AGameWithNoCampaignIsSkipped()
        {
            // Called without StartCampaign; the test expects no config file to be written.
            new Core().OnGameInitializationFinished(NewGame());

            Assert.False(File.Exists(PathProvider.ConfigFilePath));
        }

        [Fact]
        public void FixMGTCompanionsRevertsTheHeroAndCopiesTheFields()
        {
            var empire = new CultureObject { StringId = "empire" };
            var right = Character("w", true, empire);
            right.HairTags = "hair";
            // Set by reflection because the field is private; the fix must copy it to the hero's
            // character.
            typeof(CharacterObject).GetField("_battleEquipmentTemplate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(right, "battle");
            // FixMGTCompanions maps w__mtg_companion back to the character w. The hero's character
            // then takes w's empire culture in place of newland, along with w's hair tags and
            // equipment field.
            var hero = new Hero(Character("w__mtg_companion", true, new CultureObject { StringId = "newland" }));
            var game = NewGame(right, hero);

            Core.FixMGTCompanions(game);

            Assert.Same(right, hero.Template);
            Assert.Same(empire, hero.CharacterObject.Culture);
            Assert.Equal("hair", hero.CharacterObject.HairTags);
            Assert.Equal("battle", hero.CharacterObject.GetFieldValue<CharacterObject, string>("_battleEquipmentTemplate"));
        }
    }
}
