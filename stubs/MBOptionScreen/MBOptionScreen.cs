// Replacement for the options-menu library MBOptionScreen, which can't be had here: only the
// members that the mod calls. The library finds a mod's AttributeSettings class and shows its
// marked properties in the game's options menu; here the example plays that part.
using System;

namespace MBOptionScreen.Settings
{
    public abstract class AttributeSettings<T> where T : AttributeSettings<T>
    {
        public abstract string Id { get; set; }
        public abstract string ModName { get; }
        public abstract string ModuleFolderName { get; }
    }
}

namespace MBOptionScreen.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingPropertyGroupAttribute : Attribute
    {
        public SettingPropertyGroupAttribute(string groupName) => GroupName = groupName;

        public string GroupName { get; }
    }
}

namespace MBOptionScreen.Attributes.v2
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingPropertyBoolAttribute : Attribute
    {
        public SettingPropertyBoolAttribute(string displayName) => DisplayName = displayName;

        public string DisplayName { get; }
        public bool RequireRestart { get; set; } = true;
    }
}
