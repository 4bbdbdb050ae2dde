/*
 * Keeps one application's default description and eight per-language variants, copied when the
 * object is built. Get returns the variant for a CurrentLanguage, and falls back to the default
 * when that variant is null. DeviceSelectionUtils creates one per app, and LocalizationConverter
 * turns language codes into the enum values used here.
 */
using UIApplication.Models;
using UIApplication.Models.ConfigUtils;

namespace UIApplication.Models.Utils
{
    public class DescriptionLocalization
    {
        private string _default;
        private string _CS;
        private string _DE;
        private string _ES;
        private string _FR;
        private string _HU;
        private string _IT;
        private string _NL;
        private string _PTBR;

        /// <summary>
        /// References are copied once at construction, so later reassignments on the
        /// ApplicationInfo object are not seen here.
        /// </summary>
        public DescriptionLocalization(ApplicationInfo data)
        {
            this._default = data.description;
            this._CS = data.description_CS;
            this._DE = data.description_DE;
            this._ES = data.description_ES;
            this._FR = data.description_FR;
            this._HU = data.description_HU;
            this._IT = data.description_IT;
            this._NL = data.description_NL;
            this._PTBR = data.description_PTBR;
        }

        public string Get(CurrentLanguage language)
        {
            switch (language)
            {
                case CurrentLanguage.Default:
                    return this._default;
                case CurrentLanguage.Czech:
                    // Only null falls back to the default. A config value of "" for description_CS
                    // returns "", not the default text. The same holds for the other languages.
                    return this._CS == null ? this._default : this._CS;
                case CurrentLanguage.German:
                    return this._DE == null ? this._default : this._DE;
                case CurrentLanguage.Spanish:
                    return this._ES == null ? this._default : this._ES;
                case CurrentLanguage.French:
                    return this._FR == null ? this._default : this._FR;
                case CurrentLanguage.Hungarian:
                    return this._HU == null ? this._default : this._HU;
                case CurrentLanguage.Italian:
                    return this._IT == null ? this._default : this._IT;
                case CurrentLanguage.Dutch:
                    return this._NL == null ? this._default : this._NL;
                case CurrentLanguage.PortugeseBrazilian:
                    return this._PTBR == null ? this._default : this._PTBR;
                // Any enum value without its own case gets the default description.
                default:
                    return this._default;
            }
        }
    }
}
