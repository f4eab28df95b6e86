/*
 * Checks small Fusion runtime pieces on their own: the version and its short form, how
 * LogSimpleUnity maps log levels onto Unity's log, and that every MetaConstant value type matches
 * its declared size and is found by it. It also checks that a default NetworkPrefabInfo refuses
 * its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Fusion;
using Fusion.Protocol;
using Xunit;
using Assert = Xunit.Assert;

namespace FusionTests.Runtime
{
    public class RuntimePiecesTests
    {
        [Fact]
        public void Versioning_reports_the_assembly_version_and_its_short_form()
        {
            Assert.Equal(new Version(2, 0, 6), Versioning.GetCurrentVersion);
            Assert.Equal(new Version(2, 0), Versioning.GetCurrentVersion.ShortVersion());
            // ShortVersion keeps the major and minor parts and drops build and revision.
            Assert.Equal(new Version(2, 1), new Version(2, 1, 3, 4).ShortVersion());
        }

        [Fact]
        public void LogSimpleUnity_writes_one_line_per_level_and_NULL_for_a_null_message()
        {
            var lines = new List<(UnityEngine.LogType, string)>();
            // Only lines with the LST prefix are kept, so other logging during the test doesn't
            // land in the list; the list is locked while it is appended to.
            Action<UnityEngine.LogType, string> onLog = (t, m) => { if (m.StartsWith("LST")) lock (lines) lines.Add((t, m)); };
            UnityEngine.Debug.LogWritten += onLog;
            try
            {
                var logger = new LogSimpleUnity();
                var context = new LogContext("LST", "Runner");
                foreach (Fusion.LogType level in Enum.GetValues(typeof(Fusion.LogType)))
                    logger.Log(level, level.ToString(), context);
                logger.Log(Fusion.LogType.Warn, null, context);
            }
            finally { UnityEngine.Debug.LogWritten -= onLog; }

            // Trace, Debug and Info all go to Unity's plain log, Warn to a warning and Error to an
            // error. Each line is the prefix, the bracketed name, a colon and the message, and the
            // null Warn message prints as NULL.
            Assert.Equal(new[]
            {
                (UnityEngine.LogType.Log, "LST [Runner]: Trace"),
                (UnityEngine.LogType.Log, "LST [Runner]: Debug"),
                (UnityEngine.LogType.Log, "LST [Runner]: Info"),
                (UnityEngine.LogType.Warning, "LST [Runner]: Warn"),
                (UnityEngine.LogType.Error, "LST [Runner]: Error"),
                (UnityEngine.LogType.Warning, "LST [Runner]: NULL"),
            }, lines);
        }

        [Fact]
        public void Every_MetaConstant_has_its_expected_size_and_is_found_by_size()
        {
            var sizeOf = typeof(Unsafe).GetMethod(nameof(Unsafe.SizeOf));
            var types = typeof(IMetaConstant).Assembly.GetTypes().Where(t => t.IsValueType && typeof(IMetaConstant).IsAssignableFrom(t)).ToList();

            Assert.Equal(145, types.Count);
            foreach (var type in types)
            {
                int expected = ((IMetaConstant)Activator.CreateInstance(type)).ExpectedSize;
                // Unsafe.SizeOf<T> has no type argument here, so it is closed over each found type
                // by reflection and called to read that type's real size.
                Assert.Equal(expected, (int)sizeOf.MakeGenericMethod(type).Invoke(null, null));
                Assert.Equal("MetaConstant" + expected, type.Name);
                Assert.Same(type, MetaConstant.Get(expected));
            }
            Assert.Throws<ArgumentOutOfRangeException>(() => MetaConstant.Get(69));
        }

        [Fact]
        public unsafe void NetworkPrefabInfo_Data_without_a_header_throws()
        {
            var info = default(NetworkPrefabInfo);
            Assert.False(info.HasHeader);
            // The pointer is cast to IntPtr because a pointer can't be boxed into the object the
            // lambda returns.
            Assert.Throws<InvalidOperationException>(() => (IntPtr)info.Data);
        }
    }
}
