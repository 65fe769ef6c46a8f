/*
 * Adds one toggle to the MBOptionScreen settings menu that acts as a button. It always reads
 * false, and setting it to true calls OnClick, which Boot sets to push a new OptionsScreen.
 */
using System;
using System.Xml.Serialization;
using MBOptionScreen.Attributes;
using MBOptionScreen.Attributes.v2;
using MBOptionScreen.Settings;
using TaleWorlds.Engine.Screens;

namespace MixedGenderCompanions.Config
{
    public class SettingsEntry : AttributeSettings<SettingsEntry>
    {
        [XmlElement]

        public override string Id { get; set; } = "MixedGenderCompanions";
        public override string ModName => "Mixed Gender Companions";
        public override string ModuleFolderName => "MixedGenderCompanions";

        [XmlIgnore]
        internal static Action OnClick { get; set; }

        [SettingPropertyGroup("Options")]
        [SettingPropertyBool("Click this to open the settings", RequireRestart = false)]
        public bool ClickToShowOptions
        {
            get => false;
            set
            {
                if (value)
                {
                    // OnClick is only assigned by Boot, so Boot must have run before the toggle is
                    // clicked.
                    OnClick();
                }
            }
        }

        internal static void Boot()
        {
            // Open the options screen, which creates its viewmodel.
            OnClick = () => ScreenManager.PushScreen(new OptionsScreen());
        }
    }
}
