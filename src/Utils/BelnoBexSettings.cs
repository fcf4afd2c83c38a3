using BelnoBex.Properties;
using System.Configuration;
using System.Globalization;

namespace BelnoBex.Utils
{
    /// <summary>
    /// The program's texts and settings: texts from Properties/Resources.resx, settings from the appSettings of App.config.
    /// </summary>
    public class BelnoBexSettings
    {
        /// <summary>
        /// Seconds to wait after each state data post; 0 when the setting is missing.
        /// </summary>
        public double StateDataPostingInterval
        {
            get
            {
                double interval;
                double.TryParse(ConfigurationManager.AppSettings["StateDataPostingInterval"], NumberStyles.Float, CultureInfo.InvariantCulture, out interval);
                return interval;
            }
        }

        /// <summary>
        /// The text of the resource key for the UI culture.
        /// </summary>
        public string getResourceTranslation(string key)
        {
            return Resources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }
    }
}
