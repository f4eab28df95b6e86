using Xunit;

namespace JALMENIA.Tests.Support
{
    /// <summary>
    /// Tests that build scenes on the stand-in engine share its static loop; they join this collection so
    /// they never run at the same time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class EngineCollection
    {
        public const string Name = "Engine";
    }
}
