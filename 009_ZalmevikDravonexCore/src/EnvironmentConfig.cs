using System;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Where the process keeps its files and registry settings. A host may hand in its own
    /// <see cref="IEnvironmentConfigProvider"/>; by default the working folder is the program's
    /// folder and special folders are the system's.
    /// </summary>
    public static class EnvironmentConfig
    {
        private static IEnvironmentConfigProvider s_provider = new DefaultProvider();

        public static void SetProvider(IEnvironmentConfigProvider provider)
        {
            s_provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        public static string DefaultWorkingFolder => s_provider.GetDefaultWorkingFolder();

        public static string DefaultRegistryLocation => s_provider.GetDefaultRegistryLocation();

        public static string GetFolderPath(Environment.SpecialFolder folder)
        {
            return s_provider.GetFolderPath(folder);
        }

        private class DefaultProvider : IEnvironmentConfigProvider
        {
            public string GetDefaultWorkingFolder()
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }

            public string GetDefaultRegistryLocation()
            {
                return null;
            }

            public string GetFolderPath(Environment.SpecialFolder folder)
            {
                return Environment.GetFolderPath(folder);
            }
        }
    }
}
