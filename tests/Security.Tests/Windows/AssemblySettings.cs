using Xunit;

// The product logs through process-wide state (Garratia Log level and listeners) and the
// WinForms tests run modal loops: test classes run one after another so they do not see each
// other's log lines or dialogs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
