/*
 * Adds an extension that trims a Version to major and minor.
 */
using System;

namespace Fusion {
  public static class VersionUtils {
    public static Version ShortVersion(this Version version) {
      return new Version(version.Major, version.Minor);
    }
  }
}
