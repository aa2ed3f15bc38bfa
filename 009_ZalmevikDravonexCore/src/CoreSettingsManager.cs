using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Typed access to the host's settings. The host hands in its reader with
    /// <see cref="ConfigSettingReaderDelegate"/>; until then the application config's appSettings are read.
    /// </summary>
    public static class CoreSettingsManager
    {
        private static Func<string, string> s_reader = name => ConfigurationManager.AppSettings[name];

        public static void ConfigSettingReaderDelegate(Func<string, string> reader)
        {
            s_reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        /// <summary>
        /// The setting converted to T, or <paramref name="defaultValue"/> when it is absent or does not convert.
        /// </summary>
        public static T GetSetting<T>(string name, T defaultValue)
        {
            string value;
            try
            {
                value = s_reader(name);
            }
            catch (Exception)
            {
                return defaultValue;
            }
            if (value == null)
                return defaultValue;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
