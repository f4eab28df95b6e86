/*
 * Times named sections of lag-compensation work and writes the results as text files under the
 * application's persistent data directory. Each section name maps to a BenchmarkData entry,
 * created on first use, that holds a Timer plus a running total, a sample count and the longest
 * sample. The four timer methods carry Conditional("LAG_COMP_BENCHMARK"), as does
 * WriteBenchmarkResults, so their call sites disappear unless that symbol is defined.
 * WriteBenchmarkResults dumps every entry and the manager's hitbox count and BVH depth to a new
 * timestamped file. WriteBVH, which has no such attribute, appends a box-drawing tree of a BVH
 * built by a pre-order recursion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Unity.Profiling;
using UnityEngine;

namespace Fusion.LagCompensation
{
  internal class LagCompensationBenchmark
  {
    string path = Application.persistentDataPath + "/LagCompensationBenchmark";

    private class BenchmarkData
    {
      /// <summary>
      /// With no accumulated samples this is 0.0 / 0, which gives NaN rather than throwing.
      /// </summary>
      public double AverageElapsedMs => _totalElapsedMs / _sampleCount;
      public double LongestElapsedMs => _longestElapsedMs;
      public double TotalMs => _totalElapsedMs; 
      public int SampleCount => _sampleCount;


      private Timer _timer;
      private double _totalElapsedMs;
      private int _sampleCount;
      private double _longestElapsedMs;

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void Start() => _timer.Start();

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void Restart() => _timer.Restart();

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void Stop(bool accumulate)
      {
        _timer.Stop();

        if (accumulate)
        {
          _totalElapsedMs += _timer.ElapsedInMilliseconds;
          _sampleCount++;

          if (_timer.ElapsedInMilliseconds > _longestElapsedMs)
          {
            _longestElapsedMs = _timer.ElapsedInMilliseconds;
          }
        }
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void Reset() => _timer.Reset();
    }

    HitboxManager _manager;
    /// <summary>
    /// Keyed by section name; BenchmarkData is a class, so the entry fetched here is the one that
    /// Start/Stop mutate.
    /// </summary>
    Dictionary<string, BenchmarkData> _benchmarkData = new Dictionary<string, BenchmarkData>();

    /// <summary>
    /// Keys that callers pass in; the string itself is the label printed in the results file.
    /// </summary>
    internal string REG_AND_ADVANCE_KEY = "Average per tick";
    internal string ADVANCE_KEY = "Advance";
    internal string ADD_KEY = "Add";
    internal string REMOVE_KEY = "Remove";
    internal string UPDATE_KEY = "Update";
    internal string QUERY = "Query";

    public LagCompensationBenchmark(HitboxManager manager) 
    {
      _manager = manager;
    }

    /// <summary>
    /// Because of Conditional, the call and the evaluation of its argument are removed from callers
    /// compiled without LAG_COMP_BENCHMARK.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Conditional ("LAG_COMP_BENCHMARK")]
    public void StartTimer(string name)
    {
      if (TryGetBenchmarkData(name, out var data)) 
      {
        data.Start();
      }
      else 
      {
        var newData = new BenchmarkData();
        newData.Start();
        _benchmarkData.Add(name, newData);
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Conditional ("LAG_COMP_BENCHMARK")]
    public void StopTimer(string name, bool accumulate)
    {
      if(TryGetBenchmarkData(name, out var data)) 
      {
        data.Stop(accumulate);
      }
      else 
      {
        var newData = new BenchmarkData();
        newData.Stop(accumulate);
        _benchmarkData.Add(name, newData);
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Conditional("LAG_COMP_BENCHMARK")]
    public void RestartTimer(string name) 
    {
      if (TryGetBenchmarkData(name, out var data))
      {
        data.Restart();
      }
      else
      {
        var newData = new BenchmarkData();
        newData.Restart();
        _benchmarkData.Add(name, newData);
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Conditional("LAG_COMP_BENCHMARK")]
    public void ResetTimer(string name)
    {
      if (TryGetBenchmarkData(name, out var data))
      {
        data.Reset();
      }
      else
      {
        var newData = new BenchmarkData();
        newData.Reset();
        _benchmarkData.Add(name, newData);
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool TryGetBenchmarkData(string name, out BenchmarkData data) 
    {
      var value = _benchmarkData.TryGetValue(name, out data);
      return value;
    }

    [Conditional("LAG_COMP_BENCHMARK")]
    public void WriteBenchmarkResults()
    {
      // The timestamp is to the second, so each call normally gets its own file; File.CreateText
      // overwrites one written within the same second.
      var filePath = ResolveFilePath("BenchmarkResults " + DateTime.Now.ToString("MM-dd-yyyy_HH-mm-ss") + ".txt");

      using (var sw = File.CreateText(filePath))
      {
        foreach (var entry in _benchmarkData)
        {
          // Fields per line: average ms per sample, total ms, sample count and longest single
          // sample in ms.
          sw.WriteLine($"{entry.Key} : {entry.Value.AverageElapsedMs} - Total : {entry.Value.TotalMs} - Samples : {entry.Value.SampleCount} - Longest : {entry.Value.LongestElapsedMs}");
        }

        // Appended after all entries, giving the tree size that the timings were taken against.
        sw.WriteLine($"Total Hitbox Colliders: {_manager.TotalHitboxes} \nBVH deep: {_manager.BVHDepth} \n");
      }
    }

    /// <summary>
    /// Creates the benchmark directory on demand so both writers can be called before anything else
    /// exists.
    /// </summary>
    private string ResolveFilePath(string name) 
    {
      if (!Directory.Exists(path)) 
      {
        Directory.CreateDirectory(path);
      }

      return Path.Combine(path, name);
    }

    /// <summary>
    /// Appends rather than overwrites, so repeated WriteBVH calls stack their trees in one BVH.txt,
    /// each ending with a newline.
    /// </summary>
    private void WriteData(string data, string fileName) 
    {
      var filePath = ResolveFilePath(fileName + ".txt");

      using (var sw = File.AppendText(filePath)) 
      {
        sw.WriteLine(data);
      }
    }

    internal void WriteBVH(BVH bvh) 
    {
      WriteData(traversePreOrder(ref bvh.rootBVH, bvh), "BVH");
    }

    private string traversePreOrder(ref BVHNode root, BVH bvh) 
    {
      // An invalid root yields an empty string, which WriteData still writes as a blank line.
      if (!root.IsValid) 
      {
        return "";
      }

      var sb = new StringBuilder();
      sb.Append(root.Index);

      var bottomPointer = "└──";
      // The left child gets ├── only when a right sibling follows below it; the right child always
      // closes the branch with └──.
      var topPoiner = root.HasRight ? "├──" : "└──";

      if (root.HasLeft) 
      {
        traverseNodes(sb, "", topPoiner, ref root.GetLeft(bvh), root.HasRight, bvh);
      }

      if (root.HasRight) 
      {
        traverseNodes(sb, "", bottomPointer, ref root.GetRight(bvh), false, bvh);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Writes one line per valid node as padding, pointer and index, with the _root name added for
    /// leaves, then recurses left before right.
    /// </summary>
    private void traverseNodes(StringBuilder sb, string padding, string pointer, ref BVHNode node, bool hasRightSibling, BVH bvh) 
    {
      if (node.IsValid)
      {
        sb.Append("\n");
        sb.Append(padding);
        sb.Append(pointer);
        sb.Append(node.Index);

        if (node.IsLeaf) 
        {
          sb.Append(" -> " + node._root.name);
        }

        // If a right sibling still follows, descendants need a │ to keep its branch line running
        // down to it; otherwise the column is left blank.
        var paddingBuilder = new StringBuilder(padding);
        if (hasRightSibling)
        {
          paddingBuilder.Append("│  ");
        }
        else
        {
          paddingBuilder.Append("   ");
        }

        var paddingForBoth = paddingBuilder.ToString();
        var bottomPointer = "└──";
        var topPoiner = node.HasRight ? "├──" : "└──";

        if (node.HasLeft) 
        {
          traverseNodes(sb, paddingForBoth, topPoiner, ref node.GetLeft(bvh), node.HasRight, bvh);
        }

        if (node.HasRight) 
        {
          traverseNodes(sb, paddingForBoth, bottomPointer, ref node.GetRight(bvh), false, bvh);
        }
      }
    }
  }
}
