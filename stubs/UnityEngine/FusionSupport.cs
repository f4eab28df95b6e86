// Stand-in for the Unity engine types the Fusion runtime pieces and the weaver name
// (UnityEngine.Scripting; MonoBehaviour and the vector and rotation structs live in the engine core files).
namespace UnityEngine.Scripting
{
    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class PreserveAttribute : System.Attribute { }
}
