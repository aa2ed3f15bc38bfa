using Xunit;

// The parts under test share process-wide state (Log levels, Mono's registry, pipe names): test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
