/*
 * Holds the mod settings persisted as XML. LoadFromFile either builds defaults, with a 0.5 ratio
 * for each known culture, and saves them, or runs Upgrade, which fills empty culture settings and
 * always saves. UpdateKnownCultures replaces the culture list with the game's cultures and adds
 * missing ones at 0. The ratio lookups short-circuit to the global FemaleRatio when DoAllCultures
 * is set. ToLines produces the text that Core logs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Renvarix.Utility;

namespace MixedGenderCompanions
{
    [System.Serializable]
    public class MixedGenderCompanionsConfig
    {
        public bool Enabled { get; set; } = true;
        public double FemaleRatio { get; set; } = 0.5D;

        public bool DoAllCultures { get; set; } = true;

        public string KnownCultures { get; set; } = "battania;vlandia;aserai;empire;sturgia;khuzait;looters;sea_raiders;mountain_bandits;forest_bandits;desert_bandits;steppe_bandits;darshi;nord;vakken;neutral_culture";

        public CultureSettings CultureSettings { get; set; }


        /// <summary>
        /// Derived and not serialized. Empty segments are dropped, so "a;;b" gives two entries.
        /// </summary>
        [XmlIgnore] public string[] KnownCulturesList => KnownCultures?.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);

        public bool Uninstall { get; set; }

        /// <summary>
        /// Replaces any existing settings, giving every listed culture a ratio of 0.5.
        /// </summary>
        public void CreateCultureSettingsFromKnownCultures(string[] knownCultures)
        {
            CultureSettings = new();

            foreach (var k in knownCultures)
            {
                CultureSettings.AddOrUpdate(k, 0.5D);
            }
        }

        public void Save()
        {
            Serializer.Serialize(PathProvider.ConfigFilePath, this);
        }

        /// <summary>
        /// With DoAllCultures every culture qualifies. Otherwise the culture needs a stored ratio
        /// above 0.01, so a ratio of 0.005 or an unlisted culture gives false.
        /// </summary>
        public bool ShouldDoCulture(string culture)
        {
            if (DoAllCultures)
            {
                return true;
            }

            var s = CultureSettings.FirstOrDefault(c => c.Culture == culture);
            if (s == null)
            {
                return false;
            }

            return s.Ratio > 0.01;
        }

        public double RatioForCharacterCulture(TaleWorlds.CampaignSystem.CharacterObject character)
        {
            if (DoAllCultures)
            {
                return FemaleRatio;
            }

            var culture = character.Culture?.StringId;
            if (culture == null)
            {
                Logger.LogError("Trying to get ratio for character " + character.StringId + " with null culture, shouldn't happen");
                return FemaleRatio;
            }

            var s = CultureSettings.FirstOrDefault(c => c.Culture == culture);

            // A culture with no stored setting falls back to the global FemaleRatio.
            return s?.Ratio ?? FemaleRatio;
        }

        /// <summary>
        /// Goes from non-culture-aware config to culture-aware config
        /// </summary>
        public void Upgrade()
        {
            if (CultureSettings == null || CultureSettings.Count == 0)
            {
                CreateCultureSettingsFromKnownCultures(KnownCulturesList);
            }
            // Saves even when nothing changed, so every load through LoadFromFile rewrites the
            // file.
            Save();
        }

        public static MixedGenderCompanionsConfig LoadFromFile()
        {
            var config = Serializer.Deserialize<MixedGenderCompanionsConfig>(PathProvider.ConfigFilePath);
            if (config == null)
            {
                config = new();
                config.CreateCultureSettingsFromKnownCultures(config.KnownCulturesList);
                config.Save();
            }
            else
            {
                config.Upgrade();
            }
            return config;
        }

        internal void UpdateKnownCultures(IEnumerable<string> cultures)
        {
            // KnownCultures is replaced, but settings for cultures no longer listed are kept. New
            // cultures start at 0, not the 0.5 used when settings are first created.
            KnownCultures = string.Join(";", cultures);
            foreach (var culture in cultures)
            {
                if (!CultureSettings.Any(cs => cs.Culture == culture))
                {
                    CultureSettings.AddOrUpdate(culture, 0);
                }
            }
            Save();
        }

        public IEnumerable<string> ToLines()
        {
            var props = GetType().GetProperties();
            foreach (var prop in props)
            {
                // Skips XmlIgnore properties, so KnownCulturesList is not printed; CultureSettings
                // prints through its own ToString.
                if (prop.GetCustomAttribute(typeof(XmlIgnoreAttribute)) == null)
                {
                    var value = prop.GetValue(this);

                    yield return $"{prop.Name} = {value}";
                }
            }
        }
    }

    [System.Serializable]
    public class CultureSettings : List<CultureSetting>
    {
        public CultureSetting AddOrUpdate(string culture, double ratio)
        {
            // An existing entry for the culture has its ratio overwritten, so this method never
            // adds a duplicate.
            var setting = Find(cs => cs.Culture == culture);
            if (setting == null)
            {
                setting = new CultureSetting { Culture = culture };
                Add(setting);
            }
            setting.Ratio = ratio;

            return setting;
        }

        public override string ToString()
        {
            StringBuilder sb = new();

            // The leading newline puts each setting on its own indented line after
            // "CultureSettings = " in ToLines, and TrimEnd drops the trailing newline.
            sb.AppendLine();
            foreach (var setting in this)
            {
                sb.AppendLine($"    {setting}");
            }
            return sb.ToString().TrimEnd();
        }
    }

    [System.Serializable]
    public class CultureSetting
    {
        /// <summary>
        /// Both properties are written as XML attributes on each element.
        /// </summary>
        [XmlAttribute]
        public string Culture { get; set; }
        [XmlAttribute]
        public double Ratio { get; set; } = 0.5D;

        public override string ToString()
        {
            return $"Culture = {Culture}, Ratio = {Ratio}";
        }
    }

}
