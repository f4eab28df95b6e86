/*
 * Registers eight Unity Editor menu entries under Tools, one per target platform for regular
 * builds and one per platform for development builds; choosing an entry calls its matching static
 * method.
 */
using UnityEditor;

public static class EditorBuildScript
{
    [MenuItem("Tools/Pirate Adventure/Build/Windows")]
    public static void BuildPC() {}

    [MenuItem("Tools/Pirate Adventure/Build/Android")]
    public static void BuildAndroid() {}

    [MenuItem("Tools/Pirate Adventure/Build/WebGL")]
    public static void BuildWebGL() {}

    [MenuItem("Tools/Pirate Adventure/Build/iOS")]
    public static void BuildIOS() {}

    /// <summary>
    /// The development entries cover the same four platforms in the same order, under their own
    /// submenu path.
    /// </summary>
    [MenuItem("Tools/Pirate Adventure/Development Build/Windows")]
    public static void BuildDevPC() {}

    [MenuItem("Tools/Pirate Adventure/Development Build/Android")]
    public static void BuildDevAndroid() {}

    [MenuItem("Tools/Pirate Adventure/Development Build/WebGL")]
    public static void BuildDevWebGL() {}

    [MenuItem("Tools/Pirate Adventure/Development Build/iOS")]
    public static void BuildDevIOS() {}
}
