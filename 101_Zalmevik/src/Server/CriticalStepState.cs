namespace Zalmevik.Server
{
    /// <summary>
    /// CriticalStepState is defined for plugin sideload based proxy upgrades
    /// </summary>
    public enum CriticalStepState
    {
        /// <summary>
        /// NotStarted is 0, so a default value reads as not started.
        /// </summary>
        NotStarted = 0,
        Started,
        Finished,
    }
}
