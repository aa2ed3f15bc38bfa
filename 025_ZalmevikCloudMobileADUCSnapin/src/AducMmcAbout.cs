/*
 * Supplies the MMC About information for the snap-in, taking the description from localized
 * resources and the version from the running assembly.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using Zalmevik.Garratia.Windows.MMCLib;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin
{
    /// <summary>
    ///     Displays information on the ZalmevikAD MMC extension, including version information for
    ///     the snapin
    /// </summary>
    [Guid(GUID)]
    [ProgId(PROG_ID)]
    [AboutSnapin(typeof(IOSSnapin))]
    [ComVisible(true)]
    public class AducMmcAbout : About
    {
        private const string GUID = "E1D6E2CD-9F79-42BB-9F34-E02502E6D9DF";
        private const string PROG_ID = "Zalmevik.Cloud.Mobile.ADUC.Snapin.AducMmcAbout";


        public AducMmcAbout()
        {
            Description = Resx.GetString(() => Resources.ABOUT_DESCRIPTION);
            var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Only three parts are shown, so an assembly version 2.5.1234.7 displays as "2.5.1234"
            // and the revision is dropped.
            Version = v.Major + "." + v.Minor + "." + v.Build;
        }
    }
}
