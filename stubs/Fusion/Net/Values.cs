// Stand-in for the Fusion runtime's value types: players, networked bools and fixed-capacity strings.
using System;
using System.Text;

namespace Fusion
{
    /// <summary>A player in a session; ids are 1-based, 0 is none.</summary>
    public readonly struct PlayerRef : IEquatable<PlayerRef>
    {
        public int PlayerId { get; }

        private PlayerRef(int playerId) { PlayerId = playerId; }

        public static PlayerRef None => default;
        public static PlayerRef FromIndex(int index) => new PlayerRef(index);

        public bool Equals(PlayerRef other) => PlayerId == other.PlayerId;
        public override bool Equals(object obj) => obj is PlayerRef p && Equals(p);
        public override int GetHashCode() => PlayerId;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a.PlayerId == b.PlayerId;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a.PlayerId != b.PlayerId;
        public override string ToString() => PlayerId == 0 ? "[Player:None]" : $"[Player:{PlayerId}]";
    }

    /// <summary>A bool that is sent over the network.</summary>
    public struct NetworkBool : IEquatable<NetworkBool>
    {
        private bool _value;

        public NetworkBool(bool value) { _value = value; }

        public static implicit operator bool(NetworkBool b) => b._value;
        public static implicit operator NetworkBool(bool b) => new NetworkBool(b);

        public bool Equals(NetworkBool other) => _value == other._value;
        public override bool Equals(object obj) => obj is NetworkBool b && Equals(b);
        public override int GetHashCode() => _value ? 1 : 0;
        public override string ToString() => _value.ToString();
    }

    /// <summary>The capacity, in characters, of a fixed-size network string.</summary>
    public interface IFixedStorage
    {
        int Capacity { get; }
    }

    public struct _16 : IFixedStorage { public int Capacity => 16; }
    public struct _32 : IFixedStorage { public int Capacity => 32; }

    /// <summary>A string of at most TSize characters (Unicode code points); longer text is cut.</summary>
    public struct NetworkString<TSize> : IEquatable<NetworkString<TSize>> where TSize : struct, IFixedStorage
    {
        private string _value;

        public NetworkString(string value)
        {
            _value = Truncate(value ?? string.Empty, default(TSize).Capacity);
        }

        private static string Truncate(string value, int capacity)
        {
            var sb = new StringBuilder();
            int count = 0;
            foreach (Rune r in value.EnumerateRunes())
            {
                if (count++ == capacity) break;
                sb.Append(r.ToString());
            }
            return sb.ToString();
        }

        public static implicit operator NetworkString<TSize>(string value) => new NetworkString<TSize>(value);

        public bool Equals(NetworkString<TSize> other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is NetworkString<TSize> s && Equals(s);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => _value ?? string.Empty;
    }
}
