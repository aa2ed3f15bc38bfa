using System.Runtime.CompilerServices;

// The configuration programs (001 agent configuration, 002 agent diagnostics) read this
// library's resources.
[assembly: InternalsVisibleTo("agentconfig")]
[assembly: InternalsVisibleTo("dadiag")]
