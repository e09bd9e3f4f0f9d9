/*
 * Reads the run options from the executable's appSettings. Any key that is absent or cannot be
 * read leaves the field default unchanged.
 */
using System;
using System.Configuration;

namespace PDFin1
{
    public class Setting
    {
        public bool autoEnd = false;
        public bool silentMode = false;

        public string outputSuffix = "_out";
        public string outputFolder = "";

        public Setting()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            string strValue = getConfigKeyValue(config, "output_suffix");
            if (strValue != null){outputSuffix = strValue;}
            
            strValue = getConfigKeyValue(config, "output_folder");
            if (strValue != null){outputFolder = strValue;}

            // Only "on", in any letter case, turns a flag on; other values such as "true" leave it
            // false.
            strValue = getConfigKeyValue(config, "auto_end");
            if (strValue != null && strValue.ToLower().CompareTo("on") == 0)
            {autoEnd = true;}

            strValue = getConfigKeyValue(config, "silent_mode");
            if (strValue != null && strValue.ToLower().CompareTo("on") == 0)
            {
                // Silent mode also forces autoEnd, whatever auto_end says.
                silentMode = true;
                autoEnd = true;
            }
        }
        /// <summary>
        /// Returns null when the key is absent or reading the settings throws, so the callers keep
        /// their defaults.
        /// </summary>
        private string getConfigKeyValue(Configuration config, string key)
        {
            string value = null;
            try
            {
            if (config.AppSettings.Settings[key] != null)
            {
                value = config.AppSettings.Settings[key].Value;
            }
            }
            catch (Exception)
            {
            }

            return value;
        }
    }
}
