using System;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.WinAgent.ServiceConfig.Util
{
    /// <summary>
    /// Opens the computer's forest on first use, once, and disposes it with itself. Forest is null
    /// when the computer is in no domain or the forest cannot be reached.
    /// </summary>
    public sealed class ADForestProvider : IDisposable
    {
        private ADForest m_forest;
        private bool m_loaded;

        public ADForest Forest
        {
            get
            {
                if (!m_loaded)
                {
                    m_loaded = true;
                    try
                    {
                        m_forest = ADForest.CreateInstance();
                    }
                    catch (Exception e)
                    {
                        Log.Warning("Failed to get the forest: {0}", e.Message);
                    }
                }
                return m_forest;
            }
        }

        public void Dispose()
        {
            if (m_forest != null)
            {
                m_forest.Dispose();
                m_forest = null;
            }
        }
    }
}
