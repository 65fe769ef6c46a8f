using System;
using System.Linq;
using Renvarix.Utility;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using static Renvarix.Utility.HarmonyPatchFactory;
using static Renvarix.Utility.ReflectionTools;

namespace MixedGenderCompanions
{
    /// <summary>
    /// Patch solely affect only companion generation, and differ only on their gender.
    /// 
    /// To ensure the amount of companions of each gender obey the settings, the generation is intercepted to chooses the right template.
    /// </summary>
    class CompanionPatch
    {
      
        /// <summary>
        /// Set once when the patch is installed and read on every CreateCompanion call.
        /// </summary>
        private static MixedGenderCompanionsConfig _config;
       
        internal static void PatchCreateCompanion(MixedGenderCompanionsConfig config)
        {
            _config = config;
            
            Logger.Indent("PatchCreateCompanion");
            
            // Installs CreateCompanion below as a Harmony prefix on
            // UrbanCharactersCampaignBehavior.CreateCompanion.
            Prefix<UrbanCharactersCampaignBehavior, CompanionPatch>("renvarix.mgc.createcompanion", "CreateCompanion");
            
            Logger.Undent();
        }

        // Just arrangement of params/method call logic for live rewriting

        private static void CreateCompanion(UrbanCharactersCampaignBehavior __instance, ref CharacterObject companionTemplate)
        {
            var companions = __instance.GetFieldValue<UrbanCharactersCampaignBehavior, System.Collections.Generic.List<Hero>>("_companions");
            
            // With no companions yet the current ratio counts as 0, so the first companion is
            // female whenever the wanted ratio is above 0.
            float currentRatio = companions.Count == 0 ? 0 : (float)companions.Count(c => c.IsFemale) / companions.Count;

            // Only the global FemaleRatio is read here; per-culture ratios are not consulted by
            // this patch.
            double wantedRatio = _config.FemaleRatio;

            // Every call, company count changes, prepare for index changes as well
            // using >= so that we ignore floating point errors
            // Also include some euphemism as next time ratio might not be met, but it's fine, it will regulate.
            // To make 100% hit rate for 1, easier to blanket users card on that instead of float hack like that
            bool makeFemaleNext = wantedRatio > 0.99 || (wantedRatio > 0 && currentRatio < wantedRatio);

            // Example: with 3 of 4 companions female (0.75) and a wanted ratio of 0.5, the next
            // companion must be male, so a female template gets swapped.
            if (companionTemplate.IsFemale == makeFemaleNext)
            {
                // There is no difference between wanted gender and this newly made companion gender. Use it.
                return;
            }

            // There is a difference between wanted gender and this newly made companion gender.
            var companionTemplates = __instance.GetFieldValue<UrbanCharactersCampaignBehavior, System.Collections.Generic.List<CharacterObject>>("_companionTemplates");

            // Prefers templates of the wanted gender whose hero is not already a companion, so a
            // swap does not duplicate someone in play.
            var sameGenderNotInPlayButAvailable = companionTemplates.Where(t => t.IsFemale == makeFemaleNext && !companions.Contains(t.HeroObject));

            // IsEmpty re-runs the deferred query, and so does GetRandomElement later; the
            // companion lists are not changed between these calls.
            if (sameGenderNotInPlayButAvailable.IsEmpty())
            {
                Logger.LogWarning("No new companion templates can be spawned, spawning for existing ones");
                // Falls back to any template of the wanted gender, even if its hero is already
                // among the companions.
                sameGenderNotInPlayButAvailable = companionTemplates.Where(t => t.IsFemale == makeFemaleNext);
            }

            // Reached only when no template of the wanted gender exists; the original template is
            // kept and the ratio drifts.
            if (sameGenderNotInPlayButAvailable.IsEmpty())
            {
                // No template of this gender exists at all.
                Logger.LogWarning("No companion available for " + (makeFemaleNext ? "female" : "male") + " gender, using original template " + companionTemplate.StringId);
                return;
            }

            // There is also companions of that gender, use that!
            
            var correctGenderCompanion = sameGenderNotInPlayButAvailable.GetRandomElement();

            Logger.Log($"Used {correctGenderCompanion.StringId} instead of {companionTemplate.StringId} due to female ratio offset. Wanted={wantedRatio} Current={currentRatio}");
            // Assigning through ref replaces the argument that the original CreateCompanion
            // receives after this prefix.
            companionTemplate = correctGenderCompanion;
        }
    }
}
