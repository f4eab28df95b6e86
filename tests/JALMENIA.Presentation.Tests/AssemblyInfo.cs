using Xunit;

// The stand-in engine's objects and frame loop are process-wide: tests that build scenes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
