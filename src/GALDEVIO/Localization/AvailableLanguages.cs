namespace GALDEVIO.Localization
{
    // The game's languages; each name is also the folder and file-name suffix under
    // Resources/Localization/ that LocalizationTextsLoader reads. English is the only one named.
    public enum AvailableLanguages
    {
        ENGLISH_GB,
    }
}
