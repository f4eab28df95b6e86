/*
 * Declares four OverTimeStatBuffer fields, all tagged with identical StatsMeta settings that
 * average per second, holding execution-time and invocation-count statistics for fixed-update and
 * render work.
 */
namespace Fusion {
  public struct BehaviourStats {
    [StatsMeta(false, 3, 1f, float.PositiveInfinity, float.PositiveInfinity, StatAveraging.PerSecond)]
    public OverTimeStatBuffer FixedUpdateExecutionTime;

    [StatsMeta(false, 3, 1f, float.PositiveInfinity, float.PositiveInfinity, StatAveraging.PerSecond)]
    public OverTimeStatBuffer FixedUpdateInvocations;

    [StatsMeta(false, 3, 1f, float.PositiveInfinity, float.PositiveInfinity, StatAveraging.PerSecond)]
    public OverTimeStatBuffer RenderExecutionTime;

    [StatsMeta(false, 3, 1f, float.PositiveInfinity, float.PositiveInfinity, StatAveraging.PerSecond)]
    public OverTimeStatBuffer RenderInvocations;
  }
}
