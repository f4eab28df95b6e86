/*
 * Marks fields with display and alert settings for a statistic. The three constructors differ only
 * in naming. Only the one taking longName sets the base display name, and ShortName stays null in
 * the one without a string. Thresholds default to positive infinity, so no value crosses them
 * unless one is given.
 */
using System;

namespace Fusion
{
  [AttributeUsage(AttributeTargets.Field)]
  public class StatsMetaAttribute : DisplayNameAttribute
  {
    public readonly string ShortName;
    public readonly float WarnThreshold;
    public readonly float ErrorThreshold;
    public readonly int Decimals;
    public readonly float Multiplier;
    public readonly bool DefaultEnabled;
    /// <summary>
    /// Every constructor defaults this to PerSample.
    /// </summary>
    public readonly StatAveraging Averaging;

    public StatsMetaAttribute(bool defaultEnabled = false, int decimals = 3, float multiplier = 1,
      float warnThreshold = float.PositiveInfinity, float errorThreshold = float.PositiveInfinity,
      StatAveraging averaging = StatAveraging.PerSample) : base(null)
    {
      DefaultEnabled = defaultEnabled;
      Decimals = decimals;
      Multiplier = multiplier;
      WarnThreshold = warnThreshold;
      ErrorThreshold = errorThreshold;
      Averaging = averaging;
    }

    public StatsMetaAttribute(string shortName, string longName, bool defaultEnabled = false, int decimals = 3, float multiplier = 1,
      float warnThreshold = float.PositiveInfinity, float errorThreshold = float.PositiveInfinity,
      StatAveraging averaging = StatAveraging.PerSample) : base(longName)
    {
      ShortName = shortName;
      DefaultEnabled = defaultEnabled;
      Decimals = decimals;
      Multiplier = multiplier;
      WarnThreshold = warnThreshold;
      ErrorThreshold = errorThreshold;
      Averaging = averaging;
    }

    /// <summary>
    /// A single string argument binds to this overload as shortName, since the two-string overload
    /// needs both names.
    /// </summary>
    public StatsMetaAttribute(string shortName, bool defaultEnabled = false, int decimals = 3, float multiplier = 1,
      float warnThreshold = float.PositiveInfinity, float errorThreshold = float.PositiveInfinity,
      StatAveraging averaging = StatAveraging.PerSample) : base(null)
    {
      ShortName = shortName;
      DefaultEnabled = defaultEnabled;
      Decimals = decimals;
      Multiplier = multiplier;
      WarnThreshold = warnThreshold;
      ErrorThreshold = errorThreshold;
      Averaging = averaging;
    }
  }

}
