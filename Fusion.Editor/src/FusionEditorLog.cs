/*
 * Sends editor messages to the Unity console with the fixed "[Fusion/Editor]" prefix and, for some
 * methods, an area tag such as [Inspector], [Config] or [Installer]; each method picks log,
 * warning or error level.
 */
namespace Fusion.Editor {
  using System;
  using UnityEngine;

  /// <summary>
  /// The editor's log, with a prefix for each area.
  /// </summary>
  static class FusionEditorLog {
    const string Prefix = "[Fusion/Editor]";

    public static void ErrorInspector(string message) => Debug.LogError($"{Prefix}[Inspector] {message}");
    public static void ErrorConfig(string message) => Debug.LogError($"{Prefix}[Config] {message}");
    public static void LogInstaller(string message) => Debug.Log($"{Prefix}[Installer] {message}");
    public static void WarnInstaller(string message) => Debug.LogWarning($"{Prefix}[Installer] {message}");
    public static void Warn(string message) => Debug.LogWarning($"{Prefix} {message}");
    public static void Error(string message, UnityEngine.Object context) => Debug.LogError($"{Prefix} {message}", context);
    public static void Exception(string message, Exception ex) => Debug.LogError($"{Prefix} {message}: {ex}");

    /// <summary>
    /// Logs an error instead of throwing, so a failed assertion does not stop the calling code.
    /// </summary>
    public static void Assert(bool condition) {
      if (!condition) {
        Debug.LogError($"{Prefix} Assertion failed");
      }
    }
  }
}
