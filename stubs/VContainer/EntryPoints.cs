// Stand-in for VContainer's entry-point interfaces (VContainer.Unity), which the container calls from the engine loop.
namespace VContainer.Unity
{
    /// <summary>Called once per frame.</summary>
    public interface ITickable
    {
        void Tick();
    }
}
