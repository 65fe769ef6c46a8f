/*
 * Backs the mod's options screen. On construction it loads the config from file and fills the
 * viewmodel; the bound UI then edits the viewmodel properties, and ExecuteDone writes them back
 * and saves. Properties marked Mapped are copied by matching name through reflection in both
 * directions. The global female ratio and the per-culture ratios are converted by hand between the
 * config's 0 to 1 doubles and whole percentages for the UI. Each CultureVM holds one culture's
 * percentage and shows it both as a slider value and as an all-or-nothing toggle.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Renvarix.Utility;
using TaleWorlds.Core;
using TaleWorlds.Engine.Screens;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace MixedGenderCompanions.Config
{
    class OptionsViewModel : ViewModel
    {
        private readonly MixedGenderCompanionsConfig _config;

        private bool _enabled;
        private int _femaleRatioAsInt;
        private bool _doCompanions;
        private int _femaleCompanionsRatioAsInt;

        private bool _doAllCultures;
        private MBBindingList<CultureVM> _cultureList;

        public OptionsViewModel()
        {
            _config = MixedGenderCompanionsConfig.LoadFromFile();

            var cfgProps = _config.GetType().GetProperties();

            // Only viewmodel properties tagged Mapped take part, and a Mapped property with no
            // config property of the same name is skipped. DoCompanions has no match, so only
            // Uninstall and Enabled are copied.
            var viewmodelProps = GetType().GetProperties().Where(p => Attribute.IsDefined(p, typeof(MappedAttribute)));

            foreach (var thisProp in viewmodelProps)
            {
                // Find matching config prop
                var otherProp = cfgProps.FirstOrDefault(p => p.Name == thisProp.Name);

                if (otherProp == null)
                {
                    continue;
                }

                // Assigns through the property setter, so Enabled raises its change notification
                // here.
                thisProp.SetValue(this, otherProp.GetValue(_config));
            }

            var knownCultureList = _config.KnownCulturesList;

            // An empty list falls back to the default config's cultures for the UI only; _config
            // itself keeps its own KnownCultures.
            if (knownCultureList.Length == 0)
            {
                var defaultConfig = new MixedGenderCompanionsConfig();
                knownCultureList = defaultConfig.KnownCulturesList;
                Logger.Log($"Config has invalid/empty known cultures '{_config.KnownCultures}', defaulting to '{defaultConfig.KnownCultures}'");
            }
            
            _cultureList = new();

            foreach (var cultureString in knownCultureList)
            {
                var setting = _config.CultureSettings.FirstOrDefault(c => c.Culture == cultureString);
                // A culture with no stored setting shows 0 %, and a stored ratio of 0.25 shows as
                // 25.
                _cultureList.Add(new(cultureString, (int)Math.Round((setting?.Ratio ?? 0) * 100D)));
            }

            // For example, 0.5 becomes 50. The backing field is set directly, with no notification
            // of its own.
            _femaleRatioAsInt = (int)Math.Round(_config.FemaleRatio * 100D);
            _doAllCultures = true;

            RefreshValues();
        }

        private void ExecuteDone()
        {
            var cfgProps = _config.GetType().GetProperties();

            var viewmodelProps = GetType().GetProperties().Where(p => Attribute.IsDefined(p, typeof(MappedAttribute)));

            foreach (var thisProp in viewmodelProps)
            {
                // Find matching config prop
                var otherProp = cfgProps.FirstOrDefault(p => p.Name == thisProp.Name);

                if (otherProp == null)
                {
                    continue;
                }

                // Reverses the constructor's copy, again by name and only for Mapped properties.
                otherProp.SetValue(_config, thisProp.GetValue(this));
            }

            foreach (var culture in CultureList)
            {
                // Converts each percentage back to a fraction, so 25 becomes 0.25. AddOrUpdate
                // creates a setting for any culture the config lacked.
                _config.CultureSettings.AddOrUpdate(culture.Value, culture.FemaleRatio / 100D);
            }

            // The config's DoAllCultures is set to true on every save, whatever the viewmodel's
            // DoAllCultures holds.
            _config.FemaleRatio = _femaleRatioAsInt / 100D;
            _config.DoAllCultures = true;

            _config.Save();
            // The config is saved before the screen is popped. Cancel pops without saving, so
            // edits made in the viewmodel are dropped.
            ScreenManager.PopScreen();
        }

        private void ExecuteCancel()
        {
            ScreenManager.PopScreen();
        }

        [Mapped]
        [DataSourceProperty]
        public bool Uninstall { get; set; }


        [Mapped]
        [DataSourceProperty]
        public bool Enabled
        {
            get => _enabled; set
            {
                if (value != _enabled)
                {
                    _enabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public string FemaleRatioAsString => FemaleRatio.ToString() + " %";

        [DataSourceProperty]
        public int FemaleRatio
        {
            get => _femaleRatioAsInt; set
            {
                if (value != _femaleRatioAsInt)
                {
                    _femaleRatioAsInt = value;
                    OnPropertyChanged();
                    // The text property is derived from this value, so it is notified as well;
                    // otherwise the label would keep showing the old percentage.
                    OnPropertyChanged(nameof(FemaleRatioAsString));
                }
            }
        }

        [Mapped]
        [DataSourceProperty]
        public bool DoCompanions
        {
            get => _doCompanions; set
            {
                _doCompanions = value;
                OnPropertyChanged();
            }
        }


        public string FemaleCompanionsRatioAsString => FemaleCompanionsRatio.ToString() + " %";


        [DataSourceProperty]
        public int FemaleCompanionsRatio
        {
            get => _femaleCompanionsRatioAsInt; set
            {
                if (value != _femaleCompanionsRatioAsInt)
                {
                    _femaleCompanionsRatioAsInt = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(FemaleCompanionsRatioAsString));
                }
            }
        }

        [DataSourceProperty]
        public bool DoAllCultures
        {
            get => _doAllCultures; set
            {
                _doAllCultures = value;
                OnPropertyChanged();
            }
        }

        [DataSourceProperty]
        public MBBindingList<CultureVM> CultureList
        {
            get => _cultureList; set
            {
                if (value != _cultureList)
                {
                    _cultureList = value;
                    OnPropertyChanged();
                }
            }
        }
    }

    class CultureVM : ViewModel
    {
        private int _femaleRatioAsInt;

        public string Value { get; set; }
        public string FemaleRatioAsString => FemaleRatio.ToString() + " %";

        [DataSourceProperty]
        public int FemaleRatio
        {
            get => _femaleRatioAsInt; set
            {
                if (value != _femaleRatioAsInt)
                {
                    _femaleRatioAsInt = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(FemaleRatioAsString));
                    // IsSelected is derived from the percentage, so any change may flip the
                    // toggle, and it is notified here.
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        [DataSourceProperty]
        public string Label => $"Apply to {Value.Replace("_", " ")}";

        [DataSourceProperty]
        public bool IsSelected
        {
            // Only 100 % counts as selected, so 60 reads as false.
            get => _femaleRatioAsInt > 99;
            set
            {
                // Setting the value it already has does nothing, so switching off a culture at 60
                // % leaves it at 60 rather than 0. Otherwise it jumps to 100 or 0 through
                // FemaleRatio, which raises the notifications.
                if (value == IsSelected)
                {
                    return;
                }

                FemaleRatio = value ? 100 : 0;
            }
        }

        public CultureVM(string value, int ratio)
        {
            Value = value;
            _femaleRatioAsInt = ratio;
        }
    }

    /// <summary>
    /// Marks the viewmodel properties that are copied to and from the config by property name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    class MappedAttribute : Attribute
    {
    }
}
