/*
 * Maps a two-letter language code to CurrentLanguage. Only the all-lowercase or all-uppercase form
 * matches. Mixed case such as "De", a region-qualified code such as "pt-BR", an unknown code and
 * null all return Default.
 */
namespace UIApplication.Models.Utils
{
    public static class LocalizationConverter
    {
        public static CurrentLanguage ConvertLanguage(string languageCode)
        {
            if (languageCode == "cs" || languageCode == "CS")
            {
                return CurrentLanguage.Czech;
            }
            else if (languageCode == "de" || languageCode == "DE")
            {
                return CurrentLanguage.German;
            }
            else if (languageCode == "es" || languageCode == "ES")
            {
                return CurrentLanguage.Spanish;
            }
            else if (languageCode == "fr" || languageCode == "FR")
            {
                return CurrentLanguage.French;
            }
            else if (languageCode == "hu" || languageCode == "HU")
            {
                return CurrentLanguage.Hungarian;
            }
            else if (languageCode == "it" || languageCode == "IT")
            {
                return CurrentLanguage.Italian;
            }
            else if (languageCode == "nl" || languageCode == "NL")
            {
                return CurrentLanguage.Dutch;
            }
            else if (languageCode == "pt" || languageCode == "PT")
            {
                // "pt" maps to Brazilian Portuguese, the only Portuguese variant the enum offers
                // here.
                return CurrentLanguage.PortugeseBrazilian;
            }
            else
            {
                return CurrentLanguage.Default;
            }
        }
    }
}
