using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAudit.Common.Logic.Api.AD
{
    /// <summary>
    /// The AD account a SQL Server instance runs as, and the service principal names (SPNs)
    /// registered on it, which Kerberos logons to the instance need.
    /// </summary>
    public class SqlInstanceServiceAccount : IDisposable
    {
        private readonly DirectoryObject m_object;

        private SqlInstanceServiceAccount(DirectoryObject directoryObject)
        {
            m_object = directoryObject;
        }

        /// <summary>
        /// Loads the account with the given sid from the forest of the connection.
        /// </summary>
        public static SqlInstanceServiceAccount Load(Connection connection, SecurityIdentifier sid)
        {
            DirectoryObject directoryObject = connection.ADForest.GetDirectoryObject(sid);
            if (directoryObject == null)
            {
                throw new ObjectNotFoundException(SafeFormat.Format("The SQL Server service account {0} is not found in Active Directory", sid.Value));
            }
            return new SqlInstanceServiceAccount(directoryObject);
        }

        /// <summary>
        /// The distinguished name of the account.
        /// </summary>
        public string DistinguishedName
        {
            get { return m_object.DN.ToString(); }
        }

        /// <summary>
        /// The SPNs of the list that the account does not hold yet (compared ignoring case).
        /// </summary>
        public IList<string> CheckMissingSPNs(string[] requiredSPNs)
        {
            ValueCollection registered = m_object.Properties[AttributeType.ServicePrincipalName];
            List<string> missing = new List<string>();
            foreach (string spn in requiredSPNs)
            {
                bool found = false;
                foreach (object value in registered)
                {
                    if (string.Equals(spn, value as string, StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found && !missing.Contains(spn))
                {
                    missing.Add(spn);
                }
            }
            return missing;
        }

        /// <summary>
        /// Registers the SPNs on the account.
        /// </summary>
        public void AddSPNs(IList<string> spns)
        {
            ValueCollection registered = m_object.Properties[AttributeType.ServicePrincipalName];
            foreach (string spn in spns)
            {
                registered.Add(spn);
            }
            m_object.Commit();
        }

        /// <summary>
        /// A PowerShell script that registers the SPNs on the account with the given sid, for an
        /// administrator allowed to write them.
        /// </summary>
        public static string GenerateFixSPNScript(byte[] serviceAccountSid, string[] requiredSPNs)
        {
            SecurityIdentifier sid = new SecurityIdentifier(serviceAccountSid, 0);
            return SafeFormat.Format("Import-Module ActiveDirectory\r\nGet-ADObject -Filter \"objectSid -eq '{0}'\" | Set-ADObject -Add @{{servicePrincipalName={1}}}\r\n",
                sid.Value, SpnList(requiredSPNs));
        }

        /// <summary>
        /// A PowerShell script that registers the SPNs on the account with the given
        /// distinguished name, for an administrator allowed to write them.
        /// </summary>
        public static string GenerateFixSPNScript(string distinguishedName, string[] requiredSPNs)
        {
            return SafeFormat.Format("Import-Module ActiveDirectory\r\nSet-ADObject -Identity '{0}' -Add @{{servicePrincipalName={1}}}\r\n",
                distinguishedName.Replace("'", "''"), SpnList(requiredSPNs));
        }

        private static string SpnList(string[] spns)
        {
            StringBuilder list = new StringBuilder("@(");
            for (int i = 0; i < spns.Length; i++)
            {
                list.Append(i == 0 ? "'" : ",'").Append(spns[i].Replace("'", "''")).Append("'");
            }
            return list.Append(")").ToString();
        }

        public void Dispose()
        {
            m_object.Dispose();
        }
    }
}
