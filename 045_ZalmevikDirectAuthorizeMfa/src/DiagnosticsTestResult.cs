namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Outcome of one diagnostics check. The numeric values are set explicitly, so changing them
    /// changes any stored or compared values.
    /// </summary>
    public enum DiagnosticsTestResult
    {
        Success = 0,
        NotApplicable = 1,
        Failure = 2,
        Warning = 3,
        // the same results under the names some checks use
        Pass = Success,
        Skipped = NotApplicable,
        Fail = Failure,
        Unknown = NotApplicable,
        CheckFailed = Failure
    }
}
