// Stand-in for the Unity engine, not the engine: a camera whose Render plays the renderer's part
// without pixels, recording on its target texture which renderers it drew.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;
        public static CameraCallback onPostRender;

        // The size of the stand-in screen, used while the camera has no target texture.
        const int ScreenWidth = 1920;
        const int ScreenHeight = 1080;

        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int cullingMask { get; set; } = -1;

        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : ScreenWidth; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : ScreenHeight; }
        }

        public void CopyFrom(Camera other)
        {
            enabled = other.enabled;
            backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags;
            targetTexture = other.targetTexture;
            cullingMask = other.cullingMask;
        }

        /// <summary>
        /// Raises onPreCull, then, for each renderer on an active GameObject whose layer is in
        /// cullingMask, sends OnWillRenderObject to that GameObject's enabled behaviours and draws
        /// it; then raises onPostRender. Works nested and on an inactive camera.
        /// </summary>
        public void Render()
        {
            if (onPreCull != null)
            {
                onPreCull(this);
            }

            var target = targetTexture;
            var drawn = GameObject.ActiveObjects()
                .Where(go => (cullingMask & (1 << go.layer)) != 0)
                .Select(go => go.GetComponent<Renderer>())
                .Where(renderer => renderer != null)
                .ToList();
            foreach (var renderer in drawn)
            {
                foreach (var behaviour in renderer.gameObject.Components.OfType<Behaviour>().Where(b => b.enabled).ToList())
                {
                    behaviour.SendMessage("OnWillRenderObject");
                }
            }
            if (target != null)
            {
                target.Draw(drawn);
            }

            if (onPostRender != null)
            {
                onPostRender(this);
            }
        }
    }

    public enum CameraClearFlags
    {
        SolidColor = 2,
    }
}
