namespace Zalmevik.DirectAudit.Common.Wizards.NewInstallation
{
    /// <summary>
    /// What the new-installation wizard hands its commit task: the installation, its management
    /// database, the credentials and script choice, the licence keys, the audit options and where
    /// the installation is published.
    /// </summary>
    public class CreateInstallData
    {
        public string DomainController { get; set; }

        public string Name { get; set; }

        public string Server { get; set; }

        public string Database { get; set; }

        public string AdditionalConnectionParameters { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool IsGenerateScript { get; set; }

        public string ScriptLocation { get; set; }

        public string[] LicenseKeys { get; set; }

        public bool DisableVideoAudit { get; set; }

        public string PublicationLocation { get; set; }

        public bool DisableSelfReview { get; set; }

        public bool DisableSelfDelete { get; set; }

        public string CustomExecuteAs { get; set; }
    }
}
