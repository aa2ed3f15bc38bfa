namespace Zalmevik.DirectAudit.Common.Wizards.NewInstallation
{
    /// <summary>
    /// What the new-installation commit task hands back: the management database created (or the
    /// two script files written instead), where the installation was published, and the errors of
    /// the steps that failed without stopping the installation (empty: full success).
    /// </summary>
    public class CreateInstallResult
    {
        public bool IsGenerateScript { get; set; }

        public string ErrorMessages { get; set; }

        public string Server { get; set; }

        public string Database { get; set; }

        public string AdditionalConnectionParameters { get; set; }

        public string PublicationLocation { get; set; }

        public string SetupServerScriptFile { get; set; }

        public string SetupDatabaseScriptFile { get; set; }
    }
}
