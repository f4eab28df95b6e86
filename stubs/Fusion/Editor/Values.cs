// Stand-in for the Fusion runtime's value types that the editor draws, with the serialized layout its
// drawers read (SceneRef, NetworkObjectGuid, NetworkPrefabRef, TickRate, InterestManagementConfig,
// SerializableDictionary, Mask256), and the UTF-32 conversion NetworkString uses.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("Fusion.Editor")]
[assembly: InternalsVisibleTo("Fusion.Editor.Tests")]

namespace Fusion
{
    public static unsafe class UTF32Tools
    {
        public struct ConversionResult
        {
            /// <summary>The UTF-16 chars of the string that were read.</summary>
            public int CharacterCount;
            /// <summary>The code points written to the buffer.</summary>
            public int CodePointCount;
        }

        /// <summary>Writes the string's code points into the buffer, up to its capacity, and returns how much was read and written.</summary>
        public static ConversionResult Convert(string str, uint* dst, int dstCapacity)
        {
            int written = 0, i = 0;
            for (; i < str.Length && written < dstCapacity; written++)
            {
                int cp = char.ConvertToUtf32(str, i);
                dst[written] = (uint)cp;
                i += char.IsSurrogatePair(str, i) ? 2 : 1;
            }
            return new ConversionResult { CharacterCount = i, CodePointCount = written };
        }
    }

    /// <summary>A scene reference: 0 is none, otherwise the build index plus one.</summary>
    [Serializable]
    public struct SceneRef : IEquatable<SceneRef>
    {
        public ulong RawValue;
        public static SceneRef FromIndex(int index) => new SceneRef { RawValue = (ulong)index + 1 };
        public int AsIndex => (int)RawValue - 1;
        public bool Equals(SceneRef o) => RawValue == o.RawValue;
        public override bool Equals(object o) => o is SceneRef s && Equals(s);
        public override int GetHashCode() => RawValue.GetHashCode();
        public override string ToString() => RawValue == 0 ? "None" : $"[Index:{AsIndex}]";
    }

    /// <summary>The asset GUID of a network object prefab, as two longs.</summary>
    [Serializable]
    public unsafe struct NetworkObjectGuid : IEquatable<NetworkObjectGuid>
    {
        public fixed long RawGuidValue[2];

        public NetworkObjectGuid(long a, long b) { RawGuidValue[0] = a; RawGuidValue[1] = b; }

        public bool IsValid => RawGuidValue[0] != 0 || RawGuidValue[1] != 0;

        public static NetworkObjectGuid Parse(string str) =>
            TryParse(str, out var g) ? g : throw new ArgumentException($"Not a valid guid: {str}", nameof(str));

        public static bool TryParse(string str, out NetworkObjectGuid guid)
        {
            guid = default;
            if (!Guid.TryParse(str ?? "", out var g)) return false;
            guid = (NetworkObjectGuid)g;
            return true;
        }

        public static explicit operator Guid(NetworkObjectGuid g)
        {
            var bytes = new byte[16];
            BitConverter.TryWriteBytes(bytes.AsSpan(0, 8), g.RawGuidValue[0]);
            BitConverter.TryWriteBytes(bytes.AsSpan(8, 8), g.RawGuidValue[1]);
            return new Guid(bytes);
        }

        public static explicit operator NetworkObjectGuid(Guid g)
        {
            var bytes = g.ToByteArray();
            return new NetworkObjectGuid(BitConverter.ToInt64(bytes, 0), BitConverter.ToInt64(bytes, 8));
        }

        public bool Equals(NetworkObjectGuid o) => RawGuidValue[0] == o.RawGuidValue[0] && RawGuidValue[1] == o.RawGuidValue[1];
        public override bool Equals(object o) => o is NetworkObjectGuid g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(RawGuidValue[0], RawGuidValue[1]);
        public override string ToString() => ((Guid)this).ToString("N");
    }

    /// <summary>A reference to a network object prefab by its GUID.</summary>
    [Serializable]
    public struct NetworkPrefabRef : IEquatable<NetworkPrefabRef>
    {
        public NetworkObjectGuid RawGuidValue;
        public bool IsValid => RawGuidValue.IsValid;
        public bool Equals(NetworkPrefabRef o) => RawGuidValue.Equals(o.RawGuidValue);
        public override bool Equals(object o) => o is NetworkPrefabRef r && Equals(r);
        public override int GetHashCode() => RawGuidValue.GetHashCode();
        public override string ToString() => RawGuidValue.ToString();
    }

    /// <summary>Tick rates: a client rate and its send and server ratios (1:1, 1/2, 1/4, 1/8).</summary>
    public static class TickRate
    {
        [Serializable]
        public struct Selection : IEquatable<Selection>
        {
            public int Client;
            public int ClientSendIndex;
            public int ServerIndex;
            public int ServerSendIndex;
            public bool Equals(Selection o) => Client == o.Client && ClientSendIndex == o.ClientSendIndex && ServerIndex == o.ServerIndex && ServerSendIndex == o.ServerSendIndex;
            public override bool Equals(object o) => o is Selection s && Equals(s);
            public override int GetHashCode() => HashCode.Combine(Client, ClientSendIndex, ServerIndex, ServerSendIndex);
        }

        /// <summary>A client rate with the rates its ratios give.</summary>
        public readonly struct Resolved
        {
            readonly int[] _rates;
            public int Client => _rates[0];
            public int Count => _rates.Length;
            public Resolved(params int[] rates) { _rates = rates; }
            public int GetTickRate(int ratioIndex) => _rates[ratioIndex];

            /// <summary>Keeps each index in range (the client rate stays the one chosen): client send and server at most the last ratio, server send not below the server.</summary>
            public Selection ClampSelection(Selection s)
            {
                s.ClientSendIndex = Math.Clamp(s.ClientSendIndex, 0, Count - 1);
                s.ServerIndex = Math.Clamp(s.ServerIndex, 0, Count - 1);
                s.ServerSendIndex = Math.Clamp(s.ServerSendIndex, s.ServerIndex, Count - 1);
                return s;
            }
        }

        static readonly Resolved[] s_Available =
        {
            new Resolved(8, 4, 2, 1), new Resolved(16, 8, 4, 2), new Resolved(24, 12, 6, 3),
            new Resolved(32, 16, 8, 4), new Resolved(48, 24, 12, 6), new Resolved(60, 30, 15),
            new Resolved(64, 32, 16, 8), new Resolved(120, 60, 30, 15), new Resolved(128, 64, 32, 16),
        };

        public static IReadOnlyList<Resolved> Available => s_Available;
        public static Selection Default => new Selection { Client = 64 };
        public static bool IsValid(int clientRate) => Array.Exists(s_Available, r => r.Client == clientRate);
        public static Resolved Get(int clientRate) => Array.Find(s_Available, r => r.Client == clientRate);
    }

    /// <summary>The area-of-interest grid of the project config.</summary>
    [Serializable]
    public class InterestManagementConfig
    {
        public int AreaOfInterestCellSize = 32;
        public Vector3Int AreaOfInterestCellGridSize = new Vector3Int(1024, 1024, 1024);

        /// <summary>True when a cell index of the grid does not fit in an int.</summary>
        public static bool CheckCellHashIntOverflow(int x, int y, int z) => (long)x * y * z > int.MaxValue;
    }

    /// <summary>The serialized part of a dictionary: its entries in a list.</summary>
    [Serializable]
    public abstract class SerializableDictionary { }

    [Serializable]
    public class SerializableDictionary<TKey, TValue> : SerializableDictionary
    {
        [Serializable]
        public struct Entry
        {
            public TKey Key;
            public TValue Value;
        }

        [SerializeField] Entry[] _items = Array.Empty<Entry>();
    }

    /// <summary>A 256-bit mask of four longs.</summary>
    public struct Mask256 : IEquatable<Mask256>
    {
        long _a, _b, _c, _d;
        public Mask256(long a, long b = 0, long c = 0, long d = 0) { _a = a; _b = b; _c = c; _d = d; }
        public long this[int i]
        {
            get => i switch { 0 => _a, 1 => _b, 2 => _c, 3 => _d, _ => throw new IndexOutOfRangeException() };
            set { switch (i) { case 0: _a = value; break; case 1: _b = value; break; case 2: _c = value; break; case 3: _d = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public bool IsNothing() => (_a | _b | _c | _d) == 0;
        public static Mask256 operator &(Mask256 x, Mask256 y) => new Mask256(x._a & y._a, x._b & y._b, x._c & y._c, x._d & y._d);
        public static Mask256 operator |(Mask256 x, Mask256 y) => new Mask256(x._a | y._a, x._b | y._b, x._c | y._c, x._d | y._d);
        public static Mask256 operator ~(Mask256 x) => new Mask256(~x._a, ~x._b, ~x._c, ~x._d);
        public static explicit operator long(Mask256 m) => m._a;
        public bool Equals(Mask256 o) => _a == o._a && _b == o._b && _c == o._c && _d == o._d;
        public override bool Equals(object o) => o is Mask256 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(_a, _b, _c, _d);
    }

    public struct Tick
    {
        public int Raw;
        public static explicit operator int(Tick t) => t.Raw;
        public override string ToString() => Raw.ToString();
    }
}
