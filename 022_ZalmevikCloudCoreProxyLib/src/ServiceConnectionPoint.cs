/*
 * Finds or creates the proxy service connection point stored under this machine's computer object
 * in Active Directory, and keeps its keyword-packed settings in step with local settings. Setters
 * compare against the stored value and mark the object dirty only on a change. Commit writes to
 * the directory only when the object is dirty. Each instance owns its DirectoryEntry and disposes
 * it.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

using log4net;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class ServiceConnectionPoint : IDisposable
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(ServiceConnectionPoint).Name);

        private const string m_scpCloudUrlAttr = @"zalmevik.core.cloudurl";
        private const string m_scpSiteAttr = @"zalmevik.mobile.proxySite";
        private const string m_scpMobileEnabledAttr = @"zalmevik.mobile.proxyScp";
        private const string m_scpTenantIdIdAttr = @"zalmevik.mobile.proxySysId";

        private readonly DirectoryEntry m_entry;
        /// <summary>
        /// Set by any SetValue or SetMultiValues call that changes a value, and cleared by Commit.
        /// </summary>
        private bool m_dirty;

        /// <summary>
        /// Returns null when the machine is not AD-integrated, when no computer object matches the
        /// machine SID, or when any step throws; in the last case, a partly built instance is
        /// disposed first.
        /// </summary>
        public static ServiceConnectionPoint GetForCurrentMachine()
        {
            ServiceConnectionPoint scp = null;
            if (!ADHelper.IsADIntegrated)
            {
                return null;
            }
            try
            {
                var computerSid = Account.GetComputerSid();
                // The computer object is looked up by objectSid in the user's domain through a
                // writable lookup, because the SCP may have to be created under it.
                using (var computerEntry = ADHelper.FindWriteableObject("(&(objectCategory=computer)(objectSid=" + computerSid + "))",
                    Environment.UserDomainName))
                {
                    if (computerEntry == null)
                    {
                        s_logger.ErrorFormat(@"AD computer object does not exist: {0}", computerSid);
                        return null;
                    }
                    string computerDn = (string)computerEntry.Properties["distinguishedName"].Value;
                    s_logger.DebugFormat(@"Finding proxy SCP under computer object: {0}", computerDn);

                    using (DirectorySearcher searcher = ADUtility.GetDirectorySearcher(computerEntry))
                    {
                        // Looks for a serviceConnectionPoint named proxy under the computer
                        // object; an existing one is reused as it is, without refreshing its
                        // values.
                        searcher.Filter = string.Format("(&(objectCategory=serviceConnectionPoint)(name=proxy))");
                        var searchResult = searcher.FindOne();
                        if (searchResult != null)
                        {
                            scp = new ServiceConnectionPoint(searchResult.GetDirectoryEntry());
                        }
                        else
                        {
                            s_logger.DebugFormat(@"Create proxy SCP under computer object: {0}", computerDn);
                            UriBuilder builder = new UriBuilder(Settings.CoreUrl);
                            builder.Path = string.Empty;
                            // The new child is committed first so that it exists in the directory;
                            // then its keywords are cleared, the required values are written, and
                            // it is committed again.
                            DirectoryEntry scpentry = computerEntry.Children.Add("CN=proxy", "serviceConnectionPoint");
                            scpentry.CommitChanges();
                            scpentry.Properties["keywords"].Clear();
                            scp = new ServiceConnectionPoint(scpentry);
                            scp.UpdateCompulsoryValues();
                            scp.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.Error($@"Exception while getting/adding proxy SCP object: {ex}");
                if (scp != null)
                {
                    scp.Dispose();
                    scp = null;
                }
            }
            return scp;
        }

        private ServiceConnectionPoint(DirectoryEntry entry)
        {
            m_entry = entry;
        }

        public string Name => (string)m_entry.Properties["distinguishedName"].Value;

        /// <summary>
        /// Writes the four required values; each SetValue skips unchanged values, so calling this
        /// on an up-to-date object leaves it clean and Commit then writes nothing.
        /// </summary>
        public void UpdateCompulsoryValues()
        {
            UriBuilder builder = new UriBuilder(Settings.CoreUrl);
            builder.Path = string.Empty;
            // The URL is stored with its path emptied, so a core URL with path /api is stored with
            // path /, and it is compared ignoring case.
            SetValue(m_scpCloudUrlAttr, builder.ToString(), StringComparer.OrdinalIgnoreCase);
            SetValue(m_scpTenantIdIdAttr, Settings.ProxyId);
            SetValue(m_scpMobileEnabledAttr, "true");
            string currentSite = InternalProxyClient.GetCurrentSite();
            SetValue(m_scpSiteAttr, currentSite);
        }

        public List<string> GetMultiValues(string attributeName)
        {
            return CrammedAttributes.GetMultiKeywordsAttribute(m_entry, attributeName);
        }

        public void SetMultiValues(string attributeName, List<string> values)
        {
            List<string> oldValue = GetMultiValues(attributeName);
            // The same reference, including both being null, means no change.
            if (object.ReferenceEquals(oldValue, values))
            {
                return;
            }
            // An equal count and order also means no change; a null values with a stored list
            // falls through and is written.
            if ((values != null
                && oldValue.Count == values.Count
                && oldValue.SequenceEqual(values)))
            {
                return;
            }

            CrammedAttributes.SetMultiKeywordsAttribute(m_entry, attributeName, values);
            s_logger.DebugFormat(@"Setting SCP {0}: <{1}> -> <{2}>", attributeName, string.Join(",", oldValue), values == null ? null : string.Join(",", values));
            m_dirty = true;
        }

        public string GetValue(string attributeName)
        {
            return CrammedAttributes.GetKeywordsAttribute(m_entry, attributeName);
        }

        public void SetValue(string attributeName, string value)
        {
            SetValue(attributeName, value, StringComparer.Ordinal);
        }

        /// <summary>
        /// The comparer decides equality; the two-argument overload uses ordinal, case-sensitive
        /// comparison.
        /// </summary>
        public void SetValue(string attributeName, string value, StringComparer comparer)
        {
            string oldValue = GetValue(attributeName);
            if (comparer.Equals(oldValue, value))
            {
                return;
            }

            CrammedAttributes.SetKeywordAttribute(m_entry, attributeName, value, false);
            s_logger.DebugFormat(@"Setting SCP {0}: {1} -> {2}", attributeName, oldValue, value);
            m_dirty = true;
        }

        /// <summary>
        /// Pending changes are written once; a second Commit with no new changes only logs.
        /// </summary>
        public void Commit()
        {
            if (m_dirty)
            {
                s_logger.Debug(@"Updating SCP at " + m_entry.Path);
                m_entry.CommitChanges();
                m_dirty = false;
            }
            else
            {
                s_logger.Debug(@"No change found in SCP " + m_entry.Path);
            }
        }

        /// <summary>
        /// Disposes the owned DirectoryEntry, after which the instance can no longer be used.
        /// </summary>
        public void Dispose()
        {
            m_entry.Dispose();
        }
    }
}
