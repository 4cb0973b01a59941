// Stand-in for NGUI: localisation; no text is loaded, so Get returns the key; keeps the language name.
public static class Localization
{
    const string DefaultLanguage = "English";

    public static string language = DefaultLanguage;

    public static string Get(string key)
    {
        return key;
    }

    internal static void ResetStandIn()
    {
        language = DefaultLanguage;
    }
}
