// The Fusion runtime's part: calls the runtime pieces as the runtime would and prints
// what they give back. Usage: dotnet run --project examples/Runtime
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Fusion;
using Fusion.Protocol;

namespace Runtime
{
    public static class Program
    {
        /// <summary>
        /// Main is marked unsafe for the header pointer and for sizeof on the two structs. It
        /// returns 0 once every step has run; an exception that is not caught here ends it early.
        /// </summary>
        public static unsafe int Main()
        {
            Version version = Versioning.GetCurrentVersion;
            Console.WriteLine($"Fusion {version}, short {version.ShortVersion()}, invalid {Versioning.InvalidVersion}");

            ILogger log = new LogSimpleUnity();
            // Logs one message for each LogType value, then a null message and an exception, all
            // with the same context.
            foreach (LogType type in Enum.GetValues<LogType>())
                log.Log(type, $"a {type} message", new LogContext("Fusion", "Runtime"));
            log.Log(LogType.Info, null, new LogContext("Fusion", "Runtime"));
            log.LogException(new InvalidOperationException("an exception"), new LogContext("Fusion", "Runtime"));

            // GetFields with no flags returns only public fields. Fields without
            // StatsMetaAttribute are skipped silently.
            foreach (Type stats in new[] { typeof(BehaviourStats), typeof(NetworkObjectStats), typeof(SimulationStats), typeof(SimulationConnectionStats) })
                foreach (FieldInfo field in stats.GetFields())
                    if (field.GetCustomAttribute<StatsMetaAttribute>() is StatsMetaAttribute m)
                        Console.WriteLine($"{stats.Name}.{field.Name}: short '{m.ShortName}', name '{m.Name}', enabled {m.DefaultEnabled}, " +
                            $"decimals {m.Decimals}, x{m.Multiplier}, warn {m.WarnThreshold}, error {m.ErrorThreshold}, {m.Averaging}");

            // For each size, a fresh instance of the type from MetaConstant.Get reports its
            // ExpectedSize, which is printed next to the marshalled size of that type.
            foreach (int size in new[] { 70, 88, 214 })
            {
                Type type = MetaConstant.Get(size);
                Console.WriteLine($"{type.Name}: ExpectedSize {((IMetaConstant)Activator.CreateInstance(type)).ExpectedSize}, Marshal.SizeOf {Marshal.SizeOf(type)}");
            }
            // Only ArgumentOutOfRangeException is caught here, and only its message is printed.
            try { MetaConstant.Get(215); }
            catch (ArgumentOutOfRangeException e) { Console.WriteLine("MetaConstant.Get(215): " + e.Message); }

            // The header is a zeroed local, and prefab holds its address. Data's offset is printed
            // as the byte difference from &header.
            NetworkObjectHeader header = default;
            var prefab = new NetworkPrefabInfo(default, &header, true);
            Console.WriteLine($"NetworkPrefabInfo: size {sizeof(NetworkPrefabInfo)}, HasHeader {prefab.HasHeader}, " +
                $"Data at header + {(byte*)prefab.Data - (byte*)&header} bytes, synchronous {prefab.IsSynchronous}, default HasHeader {default(NetworkPrefabInfo).HasHeader}");
            // The discard only forces the read of Data on a default NetworkPrefabInfo. Only
            // InvalidOperationException is caught.
            try { _ = default(NetworkPrefabInfo).Data; }
            catch (InvalidOperationException) { Console.WriteLine("NetworkPrefabInfo.Data without a header: InvalidOperationException"); }
            // Marshal.OffsetOf gives Value's offset in the marshalled layout, printed next to the
            // unmanaged size.
            Console.WriteLine($"NetworkSceneInfoWithPadding: size {sizeof(NetworkSceneInfoWithPadding)}, " +
                $"Value at {Marshal.OffsetOf<NetworkSceneInfoWithPadding>(nameof(NetworkSceneInfoWithPadding.Value))}");
            return 0;
        }
    }
}
