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
        public bool IsRealPlayer => PlayerId > 0;

        public bool Equals(PlayerRef other) => PlayerId == other.PlayerId;
        public override bool Equals(object obj) => obj is PlayerRef p && Equals(p);
        public override int GetHashCode() => PlayerId;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a.PlayerId == b.PlayerId;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a.PlayerId != b.PlayerId;
        public override string ToString() => PlayerId == 0 ? "[Player:None]" : $"[Player:{PlayerId}]";
    }

    /// <summary>A bool that is sent over the network, as an int word (above zero is true).</summary>
    [Serializable]
    public struct NetworkBool : IEquatable<NetworkBool>
    {
        [UnityEngine.SerializeField] internal int _value;

        public NetworkBool(bool value) { _value = value ? 1 : 0; }

        public static implicit operator bool(NetworkBool b) => b._value > 0;
        public static implicit operator NetworkBool(bool b) => new NetworkBool(b);

        public bool Equals(NetworkBool other) => (bool)this == (bool)other;
        public override bool Equals(object obj) => obj is NetworkBool b && Equals(b);
        public override int GetHashCode() => (bool)this ? 1 : 0;
        public override string ToString() => ((bool)this).ToString();
    }

    /// <summary>The capacity, in characters, of a fixed-size network string.</summary>
    public interface IFixedStorage
    {
        int Capacity { get; }
    }

    [Serializable]
    public unsafe struct _16 : IFixedStorage { public fixed uint Data[16]; public int Capacity => 16; }
    [Serializable]
    public unsafe struct _32 : IFixedStorage { public fixed uint Data[32]; public int Capacity => 32; }

    /// <summary>A string of at most TSize characters (Unicode code points), kept as UTF-32 words; longer text is cut.</summary>
    [Serializable]
    public unsafe struct NetworkString<TSize> : IEquatable<NetworkString<TSize>> where TSize : unmanaged, IFixedStorage
    {
        [UnityEngine.SerializeField] internal int _length;
        [UnityEngine.SerializeField] internal TSize _data;

        public NetworkString(string value)
        {
            _length = 0;
            _data = default;
            fixed (TSize* data = &_data) _length = UTF32Tools.Convert(value ?? string.Empty, (uint*)data, default(TSize).Capacity).CodePointCount;
        }

        public static implicit operator NetworkString<TSize>(string value) => new NetworkString<TSize>(value);

        public bool Equals(NetworkString<TSize> other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is NetworkString<TSize> s && Equals(s);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString()
        {
            var sb = new StringBuilder();
            fixed (TSize* data = &_data)
                for (int i = 0; i < _length; i++) sb.Append(char.ConvertFromUtf32((int)((uint*)data)[i]));
            return sb.ToString();
        }
    }
}
