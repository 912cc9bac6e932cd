// Stands in for the PreciseLocale plugin (global namespace): the device's language and region, here
// those of the process's culture.
using System.Globalization;

public static class PreciseLocale {
    /** The two-letter ISO language, e.g. "en". */
    public static string GetLanguage() {
        return CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
    }

    /** The two-letter ISO region, e.g. "US". */
    public static string GetRegion() {
        return RegionInfo.CurrentRegion.TwoLetterISORegionName;
    }

    /** The language and region, e.g. "en_US". */
    public static string GetLanguageID() {
        return GetLanguage() + "_" + GetRegion();
    }
}
