namespace Fusion.Editor {
  using System;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// Contains utilities to handle paths etc.
  /// </summary>
  static class PathUtils {

    /// <summary>
    /// Check whether <paramref name="folderWithSlashes"/> is part of the input <paramref name="path"/>. Characters before the folder are not allowed.
    /// If <paramref name="path"/> contains <paramref name="folderWithSlashes"/> its remaining path is returned as <paramref name="result"/>.
    /// Considers string.Equality == StringComparison.Ordinal.
    /// </summary>
    /// <param name="path">A rooted or relative path.</param>
    /// <param name="folderWithSlashes">Folder name such as Foo/bar or /foo.</param>
    /// <param name="result">The remaining path after path.</param>
    public static bool TryMakeRelativeToFolder(string path, string folderWithSlashes, out string result) {
      // Ordinal search, so only the first occurrence is considered.
      var index = path.IndexOf(folderWithSlashes, StringComparison.Ordinal);
      if (index < 0) {
        result = String.Empty;
        return false;
      }

      // check if the folder path starts with '/', like for example /Resources
      if (folderWithSlashes[0] != '/') {
        // A folder without a leading '/' must start the path. With a leading '/', it may appear
        // anywhere.
        if (index > 0) {
          result = String.Empty;
          return false;
        }
      }

      // For example, "Assets/Resources/a.prefab" with "/Resources/" gives "a.prefab". With
      // "Resources/" it returns false, because the index is 7.
      result = path.Substring(index + folderWithSlashes.Length);
      return true;
    }

    [Obsolete("Use TryMakeRelativeToFolder instead")]
    public static bool MakeRelativeToFolder(string path, string folder, out string result) {
      result = String.Empty;

      string normalizedPath = Normalize(path);

      // The path ends at the folder, so true is returned with an empty result.
      if (normalizedPath.Equals(folder, StringComparison.Ordinal) ||
        normalizedPath.EndsWith("/" + folder)) {
        return true;
      }

      // For example, "Assets/Foo/Bar/x.cs" with folder "Foo" gives index 7 and shift 4, so the
      // result is "Bar/x.cs".
      int index = normalizedPath.IndexOf(folder + "/", StringComparison.Ordinal);
      int shift = folder.Length + 1;
      if (index >= 0 && normalizedPath.Length >= shift) {
        result = normalizedPath.Substring(index + shift, normalizedPath.Length - index - shift);
        return true;
      }

      return false;
    }

    [Obsolete("Use Normalize instead")]
    public static string MakeSane(string path) {
      return Normalize(path);
    }

    /// <summary>
    /// Normalizes a path: it turns '\\' into '/' and removes '//' etc.
    /// </summary>
    public static string Normalize(string path) {
      // For example, "\\Assets\\Foo\\" becomes "Assets/Foo". The result never starts or ends with
      // a slash.
      return path
        .Replace("\\", "/")
        .Replace("//", "/")
        .TrimEnd('\\', '/')
        .TrimStart('\\', '/');
    }
    
    /// <summary>Removes any characters after the final point in a path.</summary>
    /// <param name="path">A string containing a path</param>
    /// <returns>The original string input with any additional characters after the final '.' removed.</returns>
    public static string GetPathWithoutExtension(string path) {
      if (path == null) {
        return null;
      }

      // For example, "Assets/x.prefab" gives "Assets/x". A path without any '.' is returned
      // unchanged.
      var index = path.LastIndexOf('.');
      if (index == -1) {
        return path;
      }

      return path.Substring(0, index);
    }
  }
}
