namespace MasterLink.Entities.Models
{
    /// <summary>
    /// A language of the app, as listed in Managers/Data/languages.json.
    /// </summary>
    public class Language
    {
        public string LanguageCode { get; set; }

        public string LanguageName { get; set; }
    }
}
