namespace Fusion.Editor {
  using UnityEngine.Scripting;
  using UnityEditor;
  using UnityEditor.Compilation;

#if UNITY_2021_1_OR_NEWER
  using InitializeOnLoadMethodAttribute = UnityEditor.InitializeOnLoadMethodAttribute;
#endif

  [InitializeOnLoad]
  public static class ILWeaverUtils {
    [MenuItem("Tools/Fusion/Run Weaver")]
    public static void RunWeaver() {
      CompilationPipeline.RequestScriptCompilation(RequestScriptCompilationOptions.CleanBuildCache);
    }
  }
}
