/*
 * Exposes a COM-visible About object for GroupPolicyMmcSnapin. It fills in the description and
 * icons from resources and the version from the executing assembly.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Zalmevik.Garratia.Windows.MMCLib;
using Zalmevik.DirectControl.GroupPolicy.MMC.Branding;

namespace Zalmevik.DirectControl.GroupPolicy.MMC
{
    /// <summary>
    /// Summary description for GroupPolicyMmcAbout.
    /// </summary>
    [
    Guid(GUID),
    ProgId(PROG_ID),
    AboutSnapin(typeof(GroupPolicyMmcSnapin)),
    ComVisible(true)
    ]
    public class GroupPolicyMmcAbout : About
    {
        /// <summary>
        /// These constants feed the Guid and ProgId attributes above, so they form the class's COM
        /// identity.
        /// </summary>
        private const string GUID = "A8598146-6D09-47d1-9687-DB30D9BAFFCF";
        private const string PROG_ID = "Zalmevik.Cloud.MMCSnapin.GroupPolicyMmcAbout";

        /// <summary>
        /// Constructor
        /// </summary>
        public GroupPolicyMmcAbout()
        {
            Description = Resources.AboutDescription;
            Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            Version = assemblyVersion.Major + "." + assemblyVersion.Minor + "." + assemblyVersion.Build;
            MainIconName = Resources.SettingIcon32;
            SmallOpenImageName = Resources.SettingIcon16;
            SmallClosedImageName = Resources.SettingIcon16;
            LargeImageName = Resources.SettingIcon16;
        }
    }
}
