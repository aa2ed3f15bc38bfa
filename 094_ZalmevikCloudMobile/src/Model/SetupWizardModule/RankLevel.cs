namespace Zalmevik.Cloud.Mobile.Model.SetupWizardModule
{
    /// <summary>
    /// Deliverable constant for wizard rank priority
    /// </summary>
    internal static class RankLevel
    {
        /// <summary>
        /// Main wizard pages, used for new enrollment & reset service call
        /// 1000 == rank
        /// </summary>
        public const int MainPages = 1000;

        /// <summary>
        /// Advanced setting like web-proxy required pages
        /// 1200 == rank
        /// </summary>
        public const int WebProxyPages = 1200;

        /// <summary>
        /// Advanced setting like specified-user required pages
        /// 1300 == rank
        /// </summary>
        public const int DisplaySpecifierPages = 1300;

        /// <summary>
        /// Advanced setting like specified-user tasks
        /// 1499 == rank
        /// </summary>
        public const int DisplaySpecifierTasks = 1499;

        /// <summary>
        /// Advanced setting like user monitor required pages
        /// 1350 == rank
        /// </summary>
        public const int UserMonitorPages = 1350;

        /// <summary>
        /// Advanced setting like user monitor tasks
        /// 1499 == rank
        /// </summary>
        public const int UserMonitorTasks = 1499;

        /// <summary>
        /// Connection Test tasks
        /// 1400 == rank
        /// </summary>
        public const int ConnectionTestTasks = 1400;

        /// <summary>
        /// Connection Test ReSult page
        /// 1498 == rank
        /// </summary>
        public const int ConnectionTestResultPages = 1498;

        /// <summary>
        /// Main wizard tasks, used for new enrollment & reset service call
        /// 1500 == rank
        /// </summary>
        public const int MainTasks = 1500;

        /// <summary>
        /// Secondary wizard pages, used for new enrollment & reset service call
        /// 2000 == rank
        /// </summary>
        public const int SecondaryPages = 2000;

        /// <summary>
        /// Secondary wizard tasks, used for new enrollment & reset service call
        /// 2500 == rank
        /// </summary>
        public const int SecondaryTasks = 2500;
    }
}
