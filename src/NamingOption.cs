/*
 * Choices for handling a companion's name, shown as text by NamingOptionStringifier.
 */
namespace MixedGenderCompanions
{
    public enum NamingOption
    {
        Genderize,
        AddSuffix,
        Untouched
    }
}
