// Stand-in for UnityEngine.Rendering.GraphicsSettings: no scriptable render pipeline asset is set, so the
// built-in pipeline is the one in use (the stand-in's shaders are the built-in ones).
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline => null;
    }

    public abstract class RenderPipelineAsset : ScriptableObject { }
}
