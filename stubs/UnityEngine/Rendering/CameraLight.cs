// Stand-in for Unity's Camera and Light (they hold their settings). Each
// frame after LateUpdate every enabled camera "renders": its object's scripts get OnPreCull, then OnPostRender.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_Cameras = new List<Camera>();

        static Camera() => EngineLoop.AfterUpdate += RenderAll;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => s_Cameras.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        public static Camera[] allCameras => s_Cameras.Where(c => c.isActiveAndEnabled).ToArray();

        internal override void OnAddedInternal() => s_Cameras.Add(this);
        internal override void OnRemovedInternal() => s_Cameras.Remove(this);

        private static void RenderAll()
        {
            foreach (Camera cam in s_Cameras.Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray())
            {
                // Only OnPreCull and OnPostRender reach the camera's scripts; Unity also sends
                // OnPreRender between them, and scripts here never get it.
                Send(cam, "OnPreCull");
                Send(cam, "OnPostRender");
            }
        }

        private static void Send(Camera cam, string message)
        {
            if (cam.destroyed) return;
            foreach (MonoBehaviour mb in cam.GetComponents<MonoBehaviour>())
                if (mb.isActiveAndEnabled) EngineLoop.CallMessage(mb, message);
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public int cullingMask { get; set; } = -1;
        public LightShadows shadows { get; set; }
    }
}
