/*
 * Derives a three-part version from the assembly's version number and offers 0.0.0 as the marker
 * for an invalid version.
 */
using System;

namespace Fusion.Protocol {
    public static class Versioning {
        public static readonly Version InvalidVersion = new Version(0, 0, 0);

        public static Version GetCurrentVersion {
            get {
                var assemblyVersion = typeof(Versioning).Assembly.GetName().Version;
                // The revision is dropped, so results compare equal to other three-part versions
                // such as InvalidVersion.
                return new Version(assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build);
            }
        }
    }
}
