namespace Zalmevik.DirectControl.GroupPolicy.MMC.Branding
{
    using System;

    internal class Resources
    {
        public const string PRODUCT_NAME = "Zalmevik Cloud Management Group Policy Settings";
        public const string COMPANY_NAME = "Zalmevik Corporation";
        public const string VERSION = "1.0";
        private const string NAMESPACE = "Zalmevik.DirectControl.GroupPolicy.MMC.Branding.Zalmevik";

        public static string AboutDescription
        {
            get
            {
                return GetString("About");
            }
        }

        public static string RootNodeName
        {
            get
            {
                return GetString("RootNodeName");
            }
        }

        public static string SettingIcon16
        {
            get
            {
                return (NAMESPACE + ".zalmevik.ico");
            }
        }

        public static string SettingIcon32
        {
            get
            {
                return (NAMESPACE + ".zalmevik32.ico");
            }
        }

        public static string SettingIconDisconnect
        {
            get
            {
                return (NAMESPACE + ".zalmevik_disabled.ico");
            }
        }

        public static string SettingIconLoading
        {
            get
            {
                return (NAMESPACE + ".zalmevik_loading.ico");
            }
        }

        private static readonly System.Lazy<System.Resources.ResourceManager> RESOURCES_MGR  = new System.Lazy<System.Resources.ResourceManager>(() => new System.Resources.ResourceManager(typeof(global::Zalmevik.DirectControl.GroupPolicy.MMC.Branding.Zalmevik.Resources)));

        private static string GetString(string name)
        {
            return RESOURCES_MGR.Value.GetString(name, System.Threading.Thread.CurrentThread.CurrentCulture);
        }
    }
}
