extern alias gateway;
#pragma warning disable 618
#pragma warning disable 6503
namespace Zalmevik.DirectAudit.Common.Dialogs
{
    using System;
    using System.Text;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Principal;
    using Zalmevik.Garratia;
    using Zalmevik.Garratia.Windows;
    using Zalmevik.Garratia.DirectoryServices;
    using Zalmevik.DirectAudit.Common.Logic.Api.DB;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase;

    /// <summary>
    /// Information about the item selected in the object picker dialog.
    /// </summary>
    public class TrusteeItem
    {
        /// <summary>
        /// Gets the Sid of the item.
        /// </summary>
        [SuppressMessage("Microsoft.Performance",
            "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] SidBytes => (byte[])m_internalItem.AdditionalAttributes[AttributeType.ObjectSid];

        /// <summary>
        /// Gets the DC+OU+RDN of the item.
        /// </summary>
        public string Rdn => m_internalItem.Name;

        /// <summary>
        /// Gets the account name of the item.
        /// </summary>
        public string AccountName
        {
            get
            {
                // The SID is rebuilt on every get, including cached ones, so SidBytes must hold a
                // valid binary SID each time.
                SecurityIdentifier sid = new SecurityIdentifier(SidBytes, 0);
                // The lookups run in order: SID translation, then name cracking from the
                // distinguished name, then the SID string. The first non-empty result is cached,
                // so later gets skip all lookups.
                if (string.IsNullOrEmpty(m_accountName))
                {
                    try
                    {
                        // .NET path: TRANSLATE SID to NAME
                        NTAccount nt = (NTAccount)sid.Translate(typeof(NTAccount));
                        m_accountName = nt.Value;
                    }
                    catch (IdentityNotMappedException ex)
                    {
                        Log.Verbose("Failed to lookup account name of sid {0}. Reason: {1}",
                            sid.Value,
                            ex.Message);
                    }
                    catch (SystemException ex)
                    {
                        Log.Verbose("Failed to lookup account name from sid {0}. Reason: {1}",
                            sid.Value,
                            ex.Message);
                    }
                }

                if (string.IsNullOrEmpty(m_accountName))
                {
                    // Try crack name.
                    string dn = (string)m_internalItem.AdditionalAttributes[AttributeType.DistinguishedName];

                    // The distinguished name attribute is used only when SID translation produced
                    // no name.
                    m_accountName = NameFormats.TranslateName(
                        dn,
                        NameFormats.ExtendedNameFormat.DistinguishedName,
                        NameFormats.ExtendedNameFormat.NTAccount);

                    if (string.IsNullOrEmpty(m_accountName))
                    {
                        Log.Verbose("Failed to lookup account name from sid {0} by TranslateName", sid.Value);
                    }
                }

                if (string.IsNullOrEmpty(m_accountName))
                {
                    // The last resort is the SID's string form, so AccountName never returns null
                    // or empty.
                    m_accountName = sid.Value;
                }

                return m_accountName;
            }
        }

        /// <summary>
        /// Gets the type of the item.
        /// </summary>
        public TrusteeType TrusteeType => Trustee.ParseType(m_internalItem.Class);


        #region For internal use
        /// <summary>
        /// Used to track the underlaying selected item from the windows object picker dialog.
        /// </summary>
        /// <param name="internalItem">Selected item from the windows ObjectPicker dialog.</param>
        internal TrusteeItem(ObjectPickerSelectedItem internalItem)
        {
            // Every property reads this item on demand, so later changes to it show up in
            // SidBytes, Rdn and TrusteeType.
            m_internalItem = internalItem;
        }

        /// <summary>
        /// For debugging.
        /// </summary>
        public void Trace()
        {
            Log.Verbose("Trustee name: {0}", AccountName);
            StringBuilder sb = new StringBuilder();
            if (SidBytes != null)
            {
                foreach (byte b in SidBytes)
                {
                    // Each byte becomes two uppercase hex digits and a space, so bytes 1 and 255
                    // give "01 FF ".
                    sb.AppendFormat("{0:X2} ", b);
                }
            }
            Log.Verbose("Trustee SID: {0}", sb);
            Log.Verbose("Trustee type: {0}", TrusteeType);
        }
        #endregion


        #region Private implementation
        private ObjectPickerSelectedItem m_internalItem;
        private string m_accountName;
        #endregion
    }
}
