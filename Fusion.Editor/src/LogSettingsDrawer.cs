/*
 * Edits Fusion's log level and trace channel settings in the Unity editor by reading and rewriting
 * the scripting define symbols of every build target. A per-target snapshot of defines is cached
 * in _defines, refreshed after each write. Log levels and trace channels are both parsed from that
 * snapshot. The draw methods read the active build target's state and flag targets that disagree.
 * A user change goes through SetLogLevel or SetTraceChannels, which rewrite the defines of all
 * targets at once.
 */
namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEditor;
  using UnityEditor.Build;
  using UnityEngine;
  using Object = UnityEngine.Object;

  internal struct LogSettingsDrawer {
    /// <summary>
    /// Ordinal lookup table from each accepted level define to its LogLevel; a target is treated as
    /// having a level only when exactly one distinct entry of this table appears among its defines.
    /// </summary>
    static readonly Dictionary<string, LogLevel> _logLevels = new Dictionary<string, LogLevel>(StringComparer.Ordinal) {
      {  "FUSION_LOGLEVEL_DEBUG",   LogLevel.Debug } ,
      {  "FUSION_LOGLEVEL_INFO",    LogLevel.Info  } ,
      {  "FUSION_LOGLEVEL_WARN",    LogLevel.Warn  } ,
      {  "FUSION_LOGLEVEL_ERROR",   LogLevel.Error } ,
      {  "FUSION_LOGLEVEL_NONE",    LogLevel.None  } ,
    };

    /// <summary>
    /// Built from every TraceChannels value, so a channel named Rpc would map from the define
    /// FUSION_TRACE_RPC; adding an enum member adds its define automatically.
    /// </summary>
    static readonly Dictionary<string, TraceChannels> _enablingDefines = Enum.GetValues(typeof(TraceChannels)).Cast<TraceChannels>().ToDictionary(x => $"FUSION_TRACE_{x.ToString().ToUpperInvariant()}", x => x);

    /// <summary>
    /// Cached split defines per build target; every read method indexes this, so it must be filled
    /// by UpdateDefines before any lookup.
    /// </summary>
    Dictionary<NamedBuildTarget, string[]> _defines;
    Lazy<GUIContent> _logLevelHelpContent;
    Lazy<GUIContent> _traceChannelsHelpContent;

    /// <summary>
    /// Fills the define cache on first use and builds the help tooltips lazily, so the code docs
    /// are only looked up when a tooltip is actually shown.
    /// </summary>
    void EnsureInitialized() {
      if (_defines == null) {
        UpdateDefines();
      }

      if (_logLevelHelpContent == null) {
        _logLevelHelpContent = new Lazy<GUIContent>(() => {
          // Copies the doc entry rather than editing it, then prefixes a note about the defines;
          // Trim drops the trailing newline when the doc text is empty.
          var content = new GUIContent(FusionCodeDoc.FindEntry(typeof(LogLevel)) ?? new GUIContent());
          content.text = ("This setting is applied with FUSION_LOGLEVEL_* defines.\n" + content.text).Trim();
          return content;
        });
      }

      if (_traceChannelsHelpContent == null) {
        _traceChannelsHelpContent = new Lazy<GUIContent>(() => {
          var content = new GUIContent(FusionCodeDoc.FindEntry(typeof(TraceChannels)) ?? new GUIContent());
          content.text = ("This setting is applied with FUSION_TRACE_* defines.\n" + content.text).Trim();
          return content;
        });
      }
    }

    public void DrawLayoutLevelEnumOnly(ScriptableObject editor) {
      // Does not call EnsureInitialized itself; the getter below does, before _defines is touched.
      LogLevel? activeBuildTargetLogLevel = GetActiveBuildTargetDefinedLogLevel();
      // A null level means the active target has no level define or has conflicting ones, shown as
      // a mixed value with Info as a placeholder.
      var mixedValue = activeBuildTargetLogLevel.HasValue == false;

      EditorGUI.BeginChangeCheck();

      LogLevel? activeLogLevel;
      using (new FusionEditorGUI.ShowMixedValueScope(mixedValue)) {
        activeLogLevel = (LogLevel)EditorGUILayout.EnumPopup(activeBuildTargetLogLevel ?? LogLevel.Info);
        Debug.Assert(activeLogLevel.HasValue);
      }

      if (EditorGUI.EndChangeCheck()) {
        SetLogLevel(activeLogLevel.Value);
      }
    }

    public void DrawLogLevelEnum(Rect rect) {
      EnsureInitialized();

      LogLevel? activeBuildTargetLogLevel = GetActiveBuildTargetDefinedLogLevel();
      var mixedValue = activeBuildTargetLogLevel.HasValue == false;

      EditorGUI.BeginChangeCheck();

      LogLevel? activeLogLevel;
      using (new FusionEditorGUI.ShowMixedValueScope(mixedValue)) {
        activeLogLevel = (LogLevel)EditorGUI.EnumPopup(rect, activeBuildTargetLogLevel ?? LogLevel.Info);
        Debug.Assert(activeLogLevel.HasValue);
      }

      if (EditorGUI.EndChangeCheck()) {
        SetLogLevel(activeLogLevel.Value);
      }
    }

    public void DrawLayout(ScriptableObject editor, bool inlineHelp = true) {

      EnsureInitialized();

      // The active target drives the shown value, while the warnings below compare all targets.
      LogLevel? activeBuildTargetLogLevel = GetActiveBuildTargetDefinedLogLevel();
      var mixedValue = activeBuildTargetLogLevel.HasValue == false;

      Rect rect = inlineHelp 
        ? FusionEditorGUI.LayoutHelpPrefix(editor, "Log Level", _logLevelHelpContent.Value)
        : EditorGUILayout.GetControlRect();

      EditorGUI.BeginChangeCheck();

      LogLevel? activeLogLevel;
      using (new FusionEditorGUI.ShowMixedValueScope(mixedValue)) {
        activeLogLevel = (LogLevel)EditorGUI.EnumPopup(rect, "Log Level", activeBuildTargetLogLevel ?? LogLevel.Info);
        Debug.Assert(activeLogLevel.HasValue);
      }

      // The warning calls sit inside the change check, so only the popup and its value decide
      // whether SetLogLevel runs.
      if (mixedValue) {
        using (var warningScope = new FusionEditorGUI.WarningScope("Either FUSION_LOGLEVEL_* define is missing for the current build target or there are more than one defined. Changing the value will ensure there is exactly one define <b>for each build target</b>.")) {
        }
      } else {
        // Checked only when the active target is consistent, so at most one log level warning
        // appears.
        LogLevel? anyBuildTargetLogLevel = GetAllBuildTargetsDefinedLogLevel();
        if (anyBuildTargetLogLevel.HasValue == false) {
          using (var warningScope = new FusionEditorGUI.WarningScope("Not all build targets have the same log level defined. Changing the value will ensure there is exactly one define <b>for each build target</b>.")) {
          }
        }
      }

      if (EditorGUI.EndChangeCheck()) {
        SetLogLevel(activeLogLevel.Value);
      }

      // Safe to read here because EnsureInitialized already ran at the top of this method.
      TraceChannels activeTraceChannels = GetActiveBuildTargetDefinedTraceChannels();

      rect = inlineHelp
        ? FusionEditorGUI.LayoutHelpPrefix(editor, "Trace Channels", _traceChannelsHelpContent.Value)
        : EditorGUILayout.GetControlRect();

      EditorGUI.BeginChangeCheck();

      activeTraceChannels = (TraceChannels)EditorGUI.EnumFlagsField(rect, "Trace Channels", activeTraceChannels);

      // Unlike log levels, channels never come back null per target; missing defines just mean
      // None, so only disagreement between targets triggers the warning.
      TraceChannels? anyBuildTargetChannels = GetAllBuildTargetsDefinedTraceChannels();
      if (anyBuildTargetChannels.HasValue == false) {
        using (var warningScope = new FusionEditorGUI.WarningScope("Not all build targets have the same trace channels defined. Changing the value will ensure the values are the same <b>for each build target</b>.")) {
        }
      }

      if (EditorGUI.EndChangeCheck()) {
        SetTraceChannels(activeTraceChannels);
      }
    }

    /// <summary>
    /// Applies one level to every cached target, for example "A;FUSION_LOGLEVEL_DEBUG" with Warn
    /// becomes "A;FUSION_LOGLEVEL_WARN", and other defines keep their order.
    /// </summary>
    void SetLogLevel(LogLevel activeLogLevel) {
      foreach (var entry in _defines) {
        var group = entry.Key;
        var defines = entry.Value;
        string logLevelDefine = null;
        foreach (var (key, value) in _logLevels) {
          if (value == activeLogLevel) {
            logLevelDefine = key;
          } else {
            ArrayUtility.Remove(ref defines, key);
          }
        }
        // A TRACE level define is not in the table, so it is stripped explicitly here to keep only
        // the chosen level.
        ArrayUtility.Remove(ref defines, "FUSION_LOGLEVEL_TRACE");

        Debug.Assert(logLevelDefine != null);
        if (ArrayUtility.Contains(defines, logLevelDefine) == false) {
          ArrayUtility.Add(ref defines, logLevelDefine);
        }

        PlayerSettings.SetScriptingDefineSymbols(group, String.Join(";", defines));
      }

      // Reloads the cache from PlayerSettings so later reads see the written state rather than the
      // local arrays.
      UpdateDefines();
    }

    /// <summary>
    /// Partitions the channel defines once, then for each target removes the disabled ones and
    /// appends any missing enabled ones.
    /// </summary>
    void SetTraceChannels(TraceChannels activeTraceChannels) {
      var enabled = new List<string>();
      var disabled = new List<string>();

      foreach (var (key, channel) in _enablingDefines) {
        if (activeTraceChannels.HasFlag(channel)) {
          enabled.Add(key);
        } else {
          disabled.Add(key);
        }
      }

      foreach (var entry in _defines) {
        var group = entry.Key;
        var defines = entry.Value;
        foreach (var def in disabled) {
          ArrayUtility.Remove(ref defines, def);
        }

        foreach (var def in enabled) {
          if (ArrayUtility.Contains(defines, def) == false) {
            ArrayUtility.Add(ref defines, def);
          }
        }

        PlayerSettings.SetScriptingDefineSymbols(group, String.Join(";", defines));
      }

      UpdateDefines();
    }

    public LogLevel? GetActiveBuildTargetDefinedLogLevel() {
      EnsureInitialized();

      var activeTarget = UnityEditor.Build.NamedBuildTarget.FromBuildTargetGroup(BuildPipeline.GetBuildTargetGroup(EditorUserBuildSettings.activeBuildTarget));
      return GetDefinedLogLevel(activeTarget);
    }

    TraceChannels GetActiveBuildTargetDefinedTraceChannels() {
      var activeTarget = UnityEditor.Build.NamedBuildTarget.FromBuildTargetGroup(BuildPipeline.GetBuildTargetGroup(EditorUserBuildSettings.activeBuildTarget));
      return GetDefinedTraceChannels(activeTarget);
    }

    /// <summary>
    /// Returns null as soon as any target lacks a single level or differs from the first, and also
    /// when there are no targets; for example Debug, Debug, Warn gives null.
    /// </summary>
    LogLevel? GetAllBuildTargetsDefinedLogLevel() {
      LogLevel? logLevel = null;

      foreach (var target in _defines.Keys) {
        LogLevel? targetLogLevel = GetDefinedLogLevel(target);
        if (targetLogLevel.HasValue == false) {
          return null;
        }

        if (logLevel.HasValue == false) {
          logLevel = targetLogLevel;
        } else if (logLevel != targetLogLevel) {
          return null;
        }
      }

      return logLevel;
    }

    TraceChannels? GetAllBuildTargetsDefinedTraceChannels() {
      TraceChannels? traceChannels = null;

      foreach (var target in _defines.Keys) {
        TraceChannels targetTraceChannels = GetDefinedTraceChannels(target);

        if (traceChannels.HasValue == false) {
          traceChannels = targetTraceChannels;
        } else if (traceChannels != targetTraceChannels) {
          return null;
        }
      }

      return traceChannels;
    }

    LogLevel? GetDefinedLogLevel(NamedBuildTarget group) {
      LogLevel? logLevel = null;
      // Repeats of the same define are tolerated; DEBUG twice yields Debug, while DEBUG with WARN
      // yields null.
      foreach (var define in _defines[group]) {
        if (_logLevels.TryGetValue(define, out var definedLevel)) {
          if (logLevel.HasValue) {
            if (logLevel != definedLevel) {
              return null;
            }
          } else {
            logLevel = definedLevel;
          }
        }
      }
      return logLevel;
    }

    /// <summary>
    /// Ors the flags of all recognised channel defines; unrelated defines, including the empty
    /// entry produced by splitting an empty define string, are ignored.
    /// </summary>
    TraceChannels GetDefinedTraceChannels(NamedBuildTarget group) {
      var traceChannels = TraceChannels.None;
      foreach (var define in _defines[group]) {
        if (_enablingDefines.TryGetValue(define, out var traceChannel)) {
          traceChannels |= traceChannel;
        }
      }
      return traceChannels;
    }

    void UpdateDefines() {
      _defines = AssetDatabaseUtils.ValidBuildTargetGroups
        .Select(UnityEditor.Build.NamedBuildTarget.FromBuildTargetGroup).ToDictionary(x => x, x => PlayerSettings.GetScriptingDefineSymbols(x).Split(';'));
      // Server is written with the indexer after the groups are mapped, so it is added or
      // overwritten without a duplicate key exception.
      _defines[UnityEditor.Build.NamedBuildTarget.Server] = PlayerSettings.GetScriptingDefineSymbols(UnityEditor.Build.NamedBuildTarget.Server).Split(';');
    }
  }
}
