namespace GALDEVIO.Localization
{
    /// <summary>
    /// The game's languages; each name is also the folder and file-name suffix under
    /// Resources/Localization/ that LocalizationTextsLoader reads. English is the only one named.
    /// </summary>
    public enum AvailableLanguages
    {
        ENGLISH_GB,
    }
}
