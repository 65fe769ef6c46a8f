using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using MixedGenderCompanions;
using Renvarix.Utility;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.DotNet;
using TaleWorlds.Engine.Screens;
using TaleWorlds.MountAndBlade;
using Xunit;

// The tests share static state (the current campaign, Harmony's patches, the config file).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MixedGenderCompanions.Tests
{
    /// <summary>
    /// Starts each test with no config file and this module loaded, and undoes what it leaves.
    /// </summary>
    public abstract class ModTest : IDisposable
    {
        protected ModTest()
        {
            File.Delete(PathProvider.ConfigFilePath);
            Managed.LoadedModules.Clear();
            Managed.LoadedModules.Add(("MixedGenderCompanions", "v1.0.0", PathProvider.ModFolderPath));
        }

        public void Dispose()
        {
            new Harmony("renvarix.mgc.createcompanion").UnpatchAll("renvarix.mgc.createcompanion");
            Campaign.Current = null;
            while (ScreenManager.TopScreen != null)
            {
                ScreenManager.PopScreen();
            }
        }

        /// <summary>Calls a member of the submodule as the game does.</summary>
        protected static void Call(Core core, string method) => typeof(MBSubModuleBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(core, null);

        protected static void SaveConfig(Action<MixedGenderCompanionsConfig> change)
        {
            var config = MixedGenderCompanionsConfig.LoadFromFile();
            change(config);
            config.Save();
        }

        protected static CharacterObject Character(string id, bool female, CultureObject culture = null) => new() { StringId = id, Name = id, IsFemale = female, Culture = culture };

        /// <summary>A game with the cultures empire and newland and the given objects.</summary>
        protected static Game NewGame(params MBObjectBase[] objects)
        {
            var game = new Game();
            game.ObjectManager.RegisterObject(new CultureObject { StringId = "empire" });
            game.ObjectManager.RegisterObject(new CultureObject { StringId = "newland" });
            foreach (var o in objects)
            {
                game.ObjectManager.RegisterObject(o);
            }
            return game;
        }

        protected static void StartCampaign(Game game)
        {
            Campaign.Current = new Campaign(Campaign.GameLoadingType.NewCampaign);
            new Core().OnGameInitializationFinished(game);
        }
    }
}
