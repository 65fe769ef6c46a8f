/*
 * Maps each NamingOption value to the text shown for it. Any value outside the three handled cases
 * yields "Unknown" followed by the value.
 */
using TaleWorlds.Library;

namespace MixedGenderCompanions
{
    public static class NamingOptionStringifier
    {
        public static string ToString(NamingOption value)
        {
            switch (value)
            {
                case NamingOption.Genderize:
                    return "Genderize where possible";
                case NamingOption.AddSuffix:
                    return "Add (F) at the end";
                case NamingOption.Untouched:
                    return "Leave as-is";
                default:
                    return $"Unknown {value}";
            }
        }
    }


}
