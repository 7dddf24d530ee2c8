namespace TELVERIX.Helpers
{
    /// <summary>
    /// The languages the app's strings are written in.
    /// </summary>
    public enum AvailableLanguages
    {
        English
    }

    public class LanguageHelper
    {
        /// <summary>
        /// The strings ship in English only, so every runtime culture falls back to English.
        /// </summary>
        public static AvailableLanguages GetAppCurrentRuntimeLanguage()
        {
            return AvailableLanguages.English;
        }
    }
}
