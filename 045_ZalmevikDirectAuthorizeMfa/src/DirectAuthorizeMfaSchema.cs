namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Contextual data node for "ArePreRequisiteConnectorsValid" diagnostic step.
    /// Main node results are shared among a group of chained checks.
    /// </summary>
    public class DiagnosticsTestContextConnectorsPrerequisiteResult : IDiagnosticsTestContext
    {
        /// <summary>
        /// Main node result for group of chained checks
        /// </summary>
        public DiagnosticsTestResult PreResult { get; private set; }

        /// <summary>
        /// Checking started, constructor equivalent
        /// </summary>
        public void Start() => PreResult = DiagnosticsTestResult.Success;

        /// <summary>
        /// Checking finished, destructor equivalent
        /// </summary>
        public void Stop()
        {
            //do nothing;
        }

        /// <summary>
        /// Save check result for Test node
        /// </summary>
        /// <param name="adder">result of child check</param>
        public void Aggregate(DiagnosticsTestResult adder)
        {
            // Folds one child result into PreResult, which only ever gets worse (Success, then
            // Warning, then Failure) until the next Start resets it.
            switch(adder)
            {
                // Success and NotApplicable from a child never improve a Warning or Failure
                // already recorded.
                case DiagnosticsTestResult.Success:
                case DiagnosticsTestResult.NotApplicable:
                    break; //no changes
                case DiagnosticsTestResult.Warning:
                    // A Warning only replaces Success, so it cannot hide a Failure recorded by an
                    // earlier child.
                    if (PreResult == DiagnosticsTestResult.Success)
                        PreResult = DiagnosticsTestResult.Warning;
                    break;
                // Failure always wins, whatever order the children report in.
                case DiagnosticsTestResult.Failure:
                    PreResult = DiagnosticsTestResult.Failure;
                    break;
            }
        }

        /// <summary>
        /// Add kind of check
        /// </summary>
        /// <param name="result">kind of check</param>
        /// <returns>result modified by main node</returns>
        public DiagnosticsTestResult Combine(DiagnosticsTestResult result)
        {
            // Adjusts a dependent check's result using the group's PreResult, so call it after
            // every child has been passed to Aggregate.
            switch (PreResult)
            {
                // Once the prerequisites have failed, the dependent result is passed through
                // unchanged.
                case DiagnosticsTestResult.Failure:
                    return result; //all other checks meaningless
                case DiagnosticsTestResult.Success:
                case DiagnosticsTestResult.NotApplicable:
                case DiagnosticsTestResult.Warning:
                    // While the prerequisites have not failed, a dependent Failure is shown as a
                    // Warning; for example PreResult Warning with result Failure gives Warning.
                    return result == DiagnosticsTestResult.Failure ? DiagnosticsTestResult.Warning : result;// warning if test failed
                // Any other PreResult value leaves the result unchanged.
                default:
                    return result;
            }
        }
    }

    /// <summary>
    /// Contextual data node recording whether a network problem was found during checking.
    /// </summary>
    public class DiagnosticsTestNetworkProblem : IDiagnosticsTestContext
    {
        /// <summary>
        /// Whether a network problem was found
        /// </summary>
        public bool Has { get; set; }

        /// <summary>
        /// Checking started, constructor equivalent
        /// </summary>
        public void Start() => Has = false;

        /// <summary>
        /// Checking finished, destructor equivalent
        /// </summary>
        public void Stop()
        {
            //do nothing;
        }
    }
}
