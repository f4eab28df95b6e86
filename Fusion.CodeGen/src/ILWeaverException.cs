/*
 * Throws ILWeaverException when condition is true. Calls to it vanish from builds that do not
 * define UNITY_EDITOR.
 */
namespace Fusion.CodeGen {
  using System.Diagnostics;

  public partial class ILWeaverException : System.Exception {
    [Conditional("UNITY_EDITOR")]
    public static void DebugThrowIf(bool condition, string message) {
      if (condition)
        throw new ILWeaverException(message);
    }
  }
}
