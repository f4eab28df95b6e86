// Stand-in for the Unity engine types the Fusion runtime pieces and the weaver name
// (UnityEngine.Scripting); MonoBehaviour and the vector and rotation structs are the engine core's.
namespace UnityEngine.Scripting
{
    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class PreserveAttribute : System.Attribute { }
}
