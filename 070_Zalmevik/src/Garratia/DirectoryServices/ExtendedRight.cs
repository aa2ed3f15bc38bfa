using System;
using System.Collections.Generic;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// An extended right in Active Directory. We only provide commonly used ones.
    /// </summary>
    public class ExtendedRight
    {
        /// <summary>
        /// Keyed by the right's directory name with default, case-sensitive comparison; the public
        /// properties read it through the private constants, so those names must match the keys
        /// used here.
        /// </summary>
        private static Dictionary<string, ExtendedRight> g_rightsByName;
        private const string RESET_PASSWORD = "User-Force-Change-Password";
        private const string CHANGE_PASSWORD = "User-Change-Password";
        private const string SEND_AS = "Send-As";
        private const string RECEIVE_AS = "Receive-As";

        private string m_name;
        private Guid m_guid;

        private ExtendedRight()
        {

        }

        /// <summary>
        /// Runs once before first use; a duplicate name would throw here and break every property
        /// of the type.
        /// </summary>
        static ExtendedRight()
        {
            g_rightsByName = new Dictionary<string, ExtendedRight>();

            ExtendedRight right = new ExtendedRight();
            right.m_name = CHANGE_PASSWORD;
            right.m_guid = new Guid("ab721a53-1e2f-11d0-9819-00aa0040529b");
            g_rightsByName.Add(right.m_name, right);

            right = new ExtendedRight();
            right.m_name = RESET_PASSWORD;
            right.m_guid = new Guid("00299570-246d-11d0-a768-00aa006e0529");
            g_rightsByName.Add(right.m_name, right);

            right = new ExtendedRight();
            right.m_name = SEND_AS;
            right.m_guid = new Guid("ab721a54-1e2f-11d0-9819-00aa0040529b");
            g_rightsByName.Add(right.m_name, right);

            right = new ExtendedRight();
            right.m_name = RECEIVE_AS;
            right.m_guid = new Guid("ab721a56-1e2f-11d0-9819-00aa0040529b");
            g_rightsByName.Add(right.m_name, right);
        }

        /// <summary>
        /// Represents the 'Change-Password' right.
        /// </summary>
        public static ExtendedRight ChangePassword
        {
            // Indexing cannot fail because the static constructor always adds all four keys.
            get { return g_rightsByName[CHANGE_PASSWORD]; }
        }

        /// <summary>
        /// Represents the 'Reset-Password' right.
        /// </summary>
        public static ExtendedRight ResetPassword
        {
            get { return g_rightsByName[RESET_PASSWORD]; }
        }

        /// <summary>
        /// Represents the 'Send-As' right.
        /// </summary>
        public static ExtendedRight SendAs
        {
            get { return g_rightsByName[SEND_AS]; }
        }

        /// <summary>
        /// Represents the 'Receive-As' right.
        /// </summary>
        public static ExtendedRight ReceiveAs
        {
            get { return g_rightsByName[RECEIVE_AS]; }
        }

        /// <summary>
        /// The name of this extended right.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The guid of this extended right.
        /// </summary>
        public Guid Guid
        {
            get { return m_guid; }
        }
    }
}
