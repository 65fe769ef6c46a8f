/*
 * Tests the mod's options screen. Each test first writes a config with an overall ratio of 0.456,
 * the known cultures empire and vlandia, and empire set to 1. It then opens the screen through the
 * settings entry and checks what the view model shows, saves, or leaves unchanged.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using MixedGenderCompanions.Config;
using Renvarix.Utility;
using TaleWorlds.Engine.Screens;
using Xunit;

namespace MixedGenderCompanions.Tests
{
    public class OptionsTests : ModTest
    {
        public OptionsTests()
        {
            SettingsEntry.Boot();
            SaveConfig(c =>
            {
                // The screen shows this as 46, so the fraction is turned into a rounded whole
                // percentage.
                c.FemaleRatio = 0.456;
                c.KnownCultures = "empire;vlandia";
                // Vlandia gets no entry, and the first test expects 50 for it, which is what a
                // known culture without a setting shows.
                c.CultureSettings.AddOrUpdate("empire", 1);
            });
        }

        /// <summary>Clicks the options menu's entry, as the example does, and gives the opened screen's view model.</summary>
        private static OptionsViewModel Open()
        {
            new SettingsEntry().ClickToShowOptions = true;
            Assert.IsType<OptionsScreen>(ScreenManager.TopScreen);
            // Single throws unless the opened screen has exactly one layer.
            return (OptionsViewModel)ScreenManager.TopScreen.Layers.Single().DataSource;
        }

        /// <summary>
        /// The commands are non-public, so reflection calls them the way the screen's buttons
        /// would.
        /// </summary>
        private static void Click(OptionsViewModel viewModel, string command) => typeof(OptionsViewModel).GetMethod(command, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewModel, null);

        [Fact]
        public void TheClickOpensTheScreenWithTheConfigsValues()
        {
            var viewModel = Open();

            Assert.Equal(46, viewModel.FemaleRatio);
            Assert.True(viewModel.Enabled);
            Assert.Equal(new[] { "empire", "vlandia" }, viewModel.CultureList.Select(c => c.Value));
            Assert.Equal(new[] { 100, 50 }, viewModel.CultureList.Select(c => c.FemaleRatio));
        }

        [Fact]
        public void DoneSavesWhatWasSetAndClosesTheScreen()
        {
            var viewModel = Open();
            viewModel.FemaleRatio = 37;
            // Index 1 is vlandia because the list follows the order in KnownCultures.
            viewModel.CultureList[1].FemaleRatio = 20;
            viewModel.Uninstall = true;

            Click(viewModel, "ExecuteDone");

            Assert.Null(ScreenManager.TopScreen);
            var config = Serializer.Deserialize<MixedGenderCompanionsConfig>(PathProvider.ConfigFilePath);
            Assert.Equal(0.37, config.FemaleRatio);
            Assert.Equal(0.2, config.CultureSettings.Single(c => c.Culture == "vlandia").Ratio);
            Assert.True(config.Uninstall);
        }

        [Fact]
        public void CancelClosesTheScreenAndSavesNothing()
        {
            var viewModel = Open();
            // The constructor's SaveConfig wrote this file, so it holds the state before any edit.
            var saved = File.ReadAllText(PathProvider.ConfigFilePath);
            viewModel.FemaleRatio = 37;

            Click(viewModel, "ExecuteCancel");

            Assert.Null(ScreenManager.TopScreen);
            Assert.Equal(saved, File.ReadAllText(PathProvider.ConfigFilePath));
        }

        [Fact]
        public void UntickingACultureAt100SetsItTo0AndTickingSets100()
        {
            // Index 0 is empire, which starts at 100 because its stored ratio is 1.
            var empire = Open().CultureList[0];

            empire.IsSelected = false;
            Assert.Equal(0, empire.FemaleRatio);

            empire.IsSelected = true;
            Assert.Equal(100, empire.FemaleRatio);
        }
    }
}
