// Stand-in for the Unity engine types the Fusion runtime pieces and the weaver name
// (UnityEngine.Scripting; MonoBehaviour and the maths come from the engine core).
namespace UnityEngine.Scripting
{
    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class PreserveAttribute : System.Attribute { }
}
