/*
 * Keeps the newest 64 time-stamped samples in a fixed-size ring inside the struct and derives
 * statistics from them. Add writes at _head and, once full, advances _tail so the oldest sample is
 * overwritten. Get maps a logical index onto the ring, with 0 as the oldest sample. Samples added
 * by value take the time captured by the last UpdateTime call on the static clock that every
 * buffer shares. With accumulation on, values stamped with the same captured time are summed into
 * one sample.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Fusion
{
  public unsafe struct OverTimeStatBuffer
  {
    /// <summary>
    /// Two doubles at fixed offsets give a 16-byte layout, so each pair of doubles in _buffer can
    /// be read as one Sample.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Sample
    {
      [FieldOffset(0)]
      public double Time;
      [FieldOffset(8)]
      public double Value;
    }

    /// <summary>
    /// Shared by every buffer: _timeLocked is the timestamp that Add(double) puts on new samples,
    /// and only UpdateTime sets it.
    /// </summary>
    private static Timer _timer;
    private static double _timeLocked;

    public const int CAPACITY = 64;
    private const int BUFFER_SIZE = CAPACITY * 2;

    /// <summary>
    /// _head is the next slot to write and _tail the oldest sample; both stay within 0..CAPACITY-1.
    /// </summary>
    private int _head;
    private int _tail;
    private int _count;
    private fixed double _buffer[BUFFER_SIZE];

    public static double GetTime()
    {
      // The clock starts on first use, and starts again whenever it is found stopped.
      if (!_timer.IsRunning)
      {
        _timer = Timer.StartNew();
      }
      // Add 1 second because we want to avoid zero in 24/7 games
      return _timer.ElapsedInSeconds + 1;
    }

    public static void UpdateTime()
    {
      _timeLocked = GetTime();
    }

    public int Length => _count;

    public int Capacity => CAPACITY;

    public bool Empty => _count == 0;

    public Sample this[int index] => Get(index);

    public Sample Get(int index)
    {
      // The unsigned cast turns negative indices into huge values, so one compare rejects both
      // negatives and indices at or past the count.
      if ((uint)index >= (uint)_count)
      {
        throw new IndexOutOfRangeException();
      }

      fixed (double* buffer = _buffer)
      {
        Sample* samples = (Sample*)buffer;
        // The logical index wraps from the oldest sample: with _tail 60 and index 6, slot 66 % 64
        // = 2 is read.
        return samples[(_tail + index) % CAPACITY];
      }
    }

    internal void Clear()
    {
      // ClearFast only resets the counters and leaves old samples in memory; Clear also zeroes all
      // 128 doubles.
      ClearFast();
      fixed (double* buffer = _buffer)
      {
        Native.MemClear(buffer, sizeof(double) * BUFFER_SIZE);
      }
    }

    internal void ClearFast()
    {
      _head = _tail = _count = 0;
    }

    public double? GetTimeSpan()
    {
      if (_count == 0)
        return null;

      return Get(_count - 1).Time - Get(0).Time;
    }

    public double? GetTimeMin()
    {
      if (_count == 0)
        return null;

      return Get(0).Time;
    }

    public double? GetTimeMax()
    {
      if (_count == 0)
        return null;

      return Get(_count - 1).Time;
    }

    public double? CalculateMin()
    {
      if (_count == 0)
        return null;

      var value = Get(0).Value;
      for (int i = 1; i < _count; ++i)
      {
        var newValue = Get(i).Value;
        if (newValue < value)
        {
          value = newValue;
        }
      }
      return value;
    }

    public double? CalculateMax()
    {
      if (_count == 0)
        return null;

      var value = Get(0).Value;
      for (int i = 1; i < _count; ++i)
      {
        var newValue = Get(i).Value;
        if (newValue > value)
        {
          value = newValue;
        }
      }
      return value;
    }

    public double? CalculateSum()
    {
      // Unlike the other aggregates, an empty buffer yields 0 here rather than null.
      var sum = 0.0;
      for (int i = 0; i < _count; ++i)
      {
        sum += Get(i).Value;
      }
      return sum;
    }

    public double? CalculateAverage()
    {
      if (_count == 0)
        return null;

      return CalculateSum() / _count;
    }

    public double? CalculateDuration()
    {
      if (_count < 2)
        return null;

      var min = Get(0).Time;
      var max = Get(_count - 1).Time;
      return Math.Abs(max - min);
    }

    public double? CalculateAveragePerSecond()
    {
      var duration = CalculateDuration();
      return duration != null ? CalculateSum() / duration.Value : null;
    }

    public double? CalculateStandardDeviation()
    {
      // Divides by n-1: values 2 and 4 give mean 3, squared differences 2, and sqrt(2/1) ≈ 1.414.
      if (_count < 2)
        return null;

      var mean = CalculateAverage().Value;
      var sumSquaredDiffs = 0.0;
      for (int i = 0; i < _count; ++i)
      {
        double diff = Get(i).Value - mean;
        sumSquaredDiffs += diff * diff;
      }

      return Math.Sqrt(sumSquaredDiffs / (_count - 1));
    }

    public OverTimeStatBuffer? GetStatsForLastSeconds(double seconds)
    {
      // Compares against the live clock rather than _timeLocked, and keeps samples from 0 to
      // seconds old; samples with later timestamps are skipped.
      double currentTime = GetTime();
      OverTimeStatBuffer stats = default;
      for (int i = 0; i < _count; ++i)
      {
        var sample = Get(i);
        double timeDiff = currentTime - sample.Time;
        if (timeDiff >= 0 && timeDiff <= seconds)
        {
          // Accumulation is off, so samples that share a time stay separate in the copy.
          stats.Add(sample, false);
        }
      }
      return stats._count > 0 ? stats : null;
    }

    public OverTimeStatBuffer? GetStatsForLastSamples(int count)
    {
      OverTimeStatBuffer stats = default;
      // The start is clamped at 0, so asking for more than Length copies every sample; a count of
      // 0 or less gives null.
      for (int i = Math.Max(0, _count - count); i < _count; ++i)
      {
        stats.Add(Get(i), false);
      }
      return stats._count > 0 ? stats : null;
    }

    public int CopyInto(ref Sample[] sample)
    {
      // A long enough array is reused, so entries past the returned count keep their old contents;
      // a null or short array is replaced by one of exactly Length.
      EnsureCapacity(ref sample);

      for (int i = 0; i < _count; ++i)
      {
        sample[i] = Get(i);
      }
      return _count;
    }

    public int CopyInto(ref double[] times, ref double[] values)
    {
      EnsureCapacity(ref times);
      EnsureCapacity(ref values);

      for (int i = 0; i < _count; ++i)
      {
        var sample = Get(i);
        times[i] = sample.Time;
        values[i] = sample.Value;
      }
      return _count;

    }

    public int CopyInto(ref float[] times, ref float[] values)
    {
      EnsureCapacity(ref times);
      EnsureCapacity(ref values);

      for (int i = 0; i < _count; ++i)
      {
        var sample = Get(i);
        times[i] = (float)sample.Time;
        values[i] = (float)sample.Value;
      }
      return _count;

    }

    public int CopyValuesInto(ref double[] values)
    {
      EnsureCapacity(ref values);

      for (int i = 0; i < _count; ++i)
      {
        values[i] = Get(i).Value;
      }
      return _count;
    }

    public int CopyValuesInto(ref float[] values)
    {
      EnsureCapacity(ref values);

      for (int i = 0; i < _count; ++i)
      {
        values[i] = (float)Get(i).Value;
      }
      return _count;
    }

    internal void Add(double value, bool accumulate = true)
    {
      Add(new Sample { Time = _timeLocked, Value = value }, accumulate);
    }

    private void EnsureCapacity<T>(ref T[] array)
    {
      if (array == null || array.Length < _count)
      {
        array = new T[_count];
      }
    }

    private void Add(Sample sample, bool accumulate)
    {
      Assert.Check(sizeof(Sample) == 16);

      fixed (double* buffer = _buffer)
      {
        Sample* samples = (Sample*)buffer;
        // Only the newest sample is checked, so a value is folded in when it has that sample's
        // timestamp, as repeated Add calls between two UpdateTime calls do.
        if (accumulate && _count > 0)
        {
          int lastIndex = (_tail + (_count - 1)) % CAPACITY;
          Sample* lastSample = &samples[lastIndex];
          if (lastSample->Time == sample.Time)
          {
            lastSample->Value += sample.Value;
            return;
          }
        }

        // When full, _head equals _tail, so advancing _tail drops the oldest sample and the write
        // then overwrites its slot: with tail 5 the sample goes to 5 and both indices become 6.
        if (_count == CAPACITY)
        {
          _tail = (_tail + 1) % CAPACITY;
        }
        else
        {
          _count++;
        }

        samples[_head] = sample;
        _head = (_head + 1) % CAPACITY;
      }
    }
  }
}
