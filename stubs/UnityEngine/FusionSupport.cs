// Stand-in for the Unity engine types the Fusion runtime pieces and the weaver name
// (UnityEngine.Scripting, MonoBehaviour, the vector and rotation structs).
namespace UnityEngine
{
    public class MonoBehaviour : Object { }

    public struct Vector2 { public float x, y; }
    public struct Vector3 { public float x, y, z; }
    public struct Vector4 { public float x, y, z, w; }
    public struct Quaternion { public float x, y, z, w; }
}

namespace UnityEngine.Scripting
{
    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class PreserveAttribute : System.Attribute { }
}
