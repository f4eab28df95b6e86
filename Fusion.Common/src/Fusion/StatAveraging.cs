/*
 * Averaging modes, each given its own power-of-two value.
 */
namespace Fusion {
  public enum StatAveraging {
    PerSample = 1 << 0,
    PerSecond = 1 << 1,
    Latest    = 1 << 2,
    RecentPeak = 1 << 3,
    Peak = 1 << 4,
    Exponential = 1 << 5
  }
}
