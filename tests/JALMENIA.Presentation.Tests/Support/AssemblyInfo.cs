using Xunit;

// The stand-in engine is one static world: tests that step it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
