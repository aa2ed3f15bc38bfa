using System;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// An Active Directory site of a forest. Its text form is "forest/site".
    /// </summary>
    [Serializable]
    public class AdSite
    {
        private const char Separator = '/';
        private readonly string m_name;
        private readonly string m_forest;

        public AdSite(string name, string forest)
        {
            m_name = name;
            m_forest = forest;
        }

        /// <summary>
        /// Parses the "forest/site" form written by ToString.
        /// </summary>
        public AdSite(string fullName)
        {
            int pos = fullName.LastIndexOf(Separator);
            if (pos < 0)
            {
                throw new ArgumentException(SafeFormat.Format("'{0}' is not a site name of the form forest/site", fullName));
            }
            m_forest = fullName.Substring(0, pos);
            m_name = fullName.Substring(pos + 1);
        }

        /// <summary>
        /// The site of this computer, or null when it has none (not joined, no site).
        /// </summary>
        public static AdSite GetCurrent()
        {
            try
            {
                using (System.DirectoryServices.ActiveDirectory.ActiveDirectorySite site = System.DirectoryServices.ActiveDirectory.ActiveDirectorySite.GetComputerSite())
                {
                    return new AdSite(site.Name, System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest().Name);
                }
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                Log.Warning("Unable to get the site of this computer: {0}", e.Message);
                return null;
            }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Forest
        {
            get { return m_forest; }
        }

        public override bool Equals(object obj)
        {
            AdSite other = obj as AdSite;
            return other != null &&
                string.Equals(m_name, other.m_name, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(m_forest, other.m_forest, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return ToString().ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return m_forest + Separator + m_name;
        }
    }
}
