/*
 * Acts as the submodule entry point. On load it wires up the settings button, logs every
 * first-chance exception except missing serializer assemblies, resets the log and loads the
 * config. After game initialization, and only in a campaign, Run reloads the config, logs it and
 * records the game's cultures in it. Unless Uninstall is set, it then loads extra texts, re-points
 * certain female heroes to their stripped templates, and, when the mod is enabled, installs the
 * CreateCompanion prefix and rebuilds the encyclopedia. Any exception from Run is logged, not
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Renvarix.Utility;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.DotNet;
using TaleWorlds.MountAndBlade;
using static Renvarix.Utility.ReflectionTools;

namespace MixedGenderCompanions
{
    public class Core : MBSubModuleBase
    {
        internal static readonly string FEMALE_ID_SUFFIX = "__ft_female";

        protected override void OnSubModuleLoad()
        {
            MixedGenderCompanions.Config.SettingsEntry.Boot();

            // First-chance notifications arrive for every exception thrown in the domain,
            // including ones caught later, so this logs all of them.
            AppDomain.CurrentDomain.FirstChanceException += (object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs args) =>
            {
                // XmlSerializer probes for a pregenerated ".XmlSerializers" assembly and handles
                // the missing file itself, so these notifications are skipped.
                if (args.Exception is System.IO.FileNotFoundException fnf && fnf.FileName?.Contains(".XmlSerializers") == true)
                    return;

                Logger.LogError(args.Exception);
            };


            base.OnSubModuleLoad();
            Logger.ResetLog();
            // If no config can be read, this creates a default one and saves it to the file.
            MixedGenderCompanionsConfig.LoadFromFile();
        }

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            base.OnBeforeInitialModuleScreenSetAsRoot();

            Logger.Log("Game version: " + Managed.GetVersionStr());
            // Expects one module per line; empty entries from CR/LF pairs are dropped.
            var versionStrs = Managed.GetModulesVersionStr().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Logger.Indent("Loaded submodules:");
            
            foreach (var m in versionStrs)
            {
                // Entries without '#' get "????" as their version, so parts[1] always exists. The
                // positive alignments right-align the name in 40 characters and the version in 20.
                var parts = m.Contains('#') ? m.Split('#') : new[] { m, "????" };
                Logger.Log($"{parts[0],40} {parts[1],20}");
            }

            Logger.Undent();

            InformationManager.DisplayMessage(new InformationMessage($"Loaded Mixed Gender Companions {typeof(Core).Assembly.GetName().Version}"));
        }

        public override void OnGameInitializationFinished(Game game)
        {
            base.OnGameInitializationFinished(game);

            if (Campaign.Current == null)
            {
                Logger.Log("OnGameInitializationFinished run skipped since this is a non-campaign state (simulation?)");
                return;
            }

            var loadingType = Campaign.Current.CampaignGameLoadingType;
            
            Logger.Log($"OnGameInitializationFinished, loading {loadingType}");
            try
            {
                // isNewGame is true only for a new campaign; loading a save passes false.
                Run(game, loadingType == Campaign.GameLoadingType.NewCampaign);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed so that a failure here does not stop game start.
                Logger.LogError(e.Message + Environment.NewLine + e.StackTrace);
            }
         }

        private void Run(Game g, bool isNewGame = false)
        {
            Logger.Log($"Adding to game {DateTime.Now}, is new game? {isNewGame}");

            // Reads the file again, so settings saved from the options screen after load are used.
            var config = MixedGenderCompanionsConfig.LoadFromFile();

            Logger.Indent("Options:");

            config.ToLines().ForEach(s => Logger.Log(s));

            Logger.Undent();

            // Runs even when Uninstall is set, and it saves the config.
            UpdateKnownCulturesInConfig(g, config);

            if (!config.Uninstall)
            {
                ApplyToGame(g, config);
            }

            Logger.Log($"Added to game {DateTime.Now}");
        }

        private void UpdateKnownCulturesInConfig(Game g, MixedGenderCompanionsConfig config)
        {
            var cultures = g.ObjectManager.GetObjectTypeList<CultureObject>().Select(c => c.StringId);

            config.UpdateKnownCultures(cultures);
        }

        private void ApplyToGame(Game g, MixedGenderCompanionsConfig config)
        {
            Logger.Indent("Go");

            LoadCustomText(g);

            FixMGTCompanions(g);

            if (config.Enabled)
            {                
                // The prefix is registered only when Enabled is set. The encyclopedia pages are
                // rebuilt after it.
                CompanionPatch.PatchCreateCompanion(config);
                
                Logger.Log("Updating encyclopedia...");
                
                Campaign.Current.EncyclopediaManager.CreateEncyclopediaPages();

                Logger.Log("...succesful");

            }
            else
            {
                Logger.Log("Mixed Gender Companions is disabled");
            }

            Logger.Undent();
        }

        internal static void FixMGTCompanions(Game g)
        {
            const string SUFFIX = "__mtg_companion";

            Logger.Indent("Fixing MGT companions");

            // Selects female heroes whose template id ends in the suffix. ToList takes a snapshot
            // before any hero is changed.
            foreach (var hero in g.ObjectManager.GetObjectTypeList<Hero>().Where(c => c.IsFemale && c.Template != null && c.Template.StringId.EndsWith(SUFFIX)).ToList())
            {
                // For example, "spc_wanderer_a__mtg_companion" becomes "spc_wanderer_a". Replace
                // removes every occurrence of the suffix, not just the trailing one.
                var sub = hero.Template.StringId.Replace(SUFFIX, "");

                // If no object has the stripped id, the hero keeps its template.
                var rightFemale = g.ObjectManager.GetObject<CharacterObject>(sub);
                if (rightFemale == null)
                {
                    continue;
                }

                Logger.Log($"Reverted {hero.Name} from template {hero.Template.StringId} to {rightFemale.StringId}");

                hero.Template = rightFemale;

                // Fields are copied by reflection from the stripped template into the hero's
                // character object, while the tag lists go through public properties.
                ReflectionTools.Copy<BasicCharacterObject>(rightFemale, hero.CharacterObject, "_culture");

                ReflectionTools.Copy<CharacterObject>(rightFemale, hero.CharacterObject, "_originCharacterStringId");
                ReflectionTools.Copy<CharacterObject>(rightFemale, hero.CharacterObject, "_battleEquipmentTemplate");
                ReflectionTools.Copy<CharacterObject>(rightFemale, hero.CharacterObject, "_civilianEquipmentTemplate");

                ReflectionTools.Copy<BasicCharacterObject>(rightFemale, hero.CharacterObject, "FormationPositionPreference");
                
                hero.CharacterObject.BeardTags = rightFemale.BeardTags;
                hero.CharacterObject.HairTags = rightFemale.HairTags;
                hero.CharacterObject.TattooTags = rightFemale.TattooTags;
            }

            Logger.Undent();
        }

        private void LoadCustomText(Game g)
        {
            g.GameTextManager.LoadGameTexts($"{PathProvider.ModFolderPath}/ModuleData/wanderer_mgc_strings.xml");
        }
    }


}
