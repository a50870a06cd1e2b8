// Stand-in for the Unity engine: UnityEngine.Rendering (RenderPipelineManager, ScriptableRenderContext, rendering enums). Written from how the game's scripts call it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        /// <summary>The engine loop calls this once a frame: the event fires for each enabled camera on an active object.</summary>
        internal static void InvokeBeginCameraRendering()
        {
            if (beginCameraRendering == null) return;
            List<Camera> cameras = new List<Camera>();
            foreach (Camera cam in EngineHost.All<Camera>())
            {
                if (cam.enabled && cam.gameObject.activeInHierarchy) cameras.Add(cam);
            }
            foreach (Camera cam in cameras)
            {
                if (cam != null) beginCameraRendering?.Invoke(new ScriptableRenderContext(), cam);
            }
        }
    }

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    public enum AmbientMode
    {
        Skybox = 0,
        Flat = 3
    }

    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum RenderQueue
    {
        Transparent = 3000
    }
}
