/*
 * Coordinates mask rendering. It keeps a registry of AlphaMaskSprite components, splits their
 * sorting-order intervals into MaskLayers, and renders each layer into a RenderTexture with a
 * hidden camera that follows whichever camera is drawing. Camera pre-cull records the drawing
 * camera, and masked sprites call GetMaskTexture while it draws. A dirty layer is rendered on its
 * first request, and post-render marks every layer dirty again. Registry changes only set a flag,
 * and the layers are rebuilt lazily on the next GetMaskTexture.
 */
using Talroza.SpriteAlphaMask.Core.Model;
using System;
using UnityEngine;

namespace Talroza.SpriteAlphaMask.Core.Components
{
    [ExecuteInEditMode]
    public class SpriteAlphaMaskSystem : MonoBehaviour
    {
        /// <summary>
        /// Shared instance returned by GetOrCreateInstance; components that have no system set
        /// adopt it.
        /// </summary>
        static SpriteAlphaMaskSystem instance;

        /// <summary>
        /// Unity layer that the mask camera culls to. The default -1 is outside 0..31, so
        /// RenderLayer renders nothing until this is set.
        /// </summary>
        public int AlphaSpritesLayer = -1;
        /// <summary>
        /// Gray level used to clear mask textures, scaled to 0..1: 255 gives 1.0, and 128 gives
        /// about 0.502.
        /// </summary>
        public byte DefaultMaskColor = 255;

        MaskLayers maskLayers = new MaskLayers();
        MaskLayersGenerator maskLayersGenerator = new MaskLayersGenerator();
        MaskRegistry maskIntervalRegistry;
        /// <summary>
        /// Set by registry change events and cleared by GenerateLayers.
        /// </summary>
        bool needGenerateLayers;

        Camera currentRenderingCamera;
        GameObject cameraGO;

        public static SpriteAlphaMaskSystem GetOrCreateInstance()
        {
            // Looks up an instance in the scene before creating a new GameObject, so an existing
            // system is reused.
            if (instance == null)
            {
                instance = FindObjectOfType<SpriteAlphaMaskSystem>();
                if (instance == null)
                {
                    var go = new GameObject();
                    go.name = "Mask System";
                    instance = go.AddComponent<SpriteAlphaMaskSystem>();
                }
            }
            return instance;
        }

        public SortingOrderInterval CurrentRenderingSortingOrderInterval { get; private set; }
        public bool IsRendering
        {
            get
            {
                return currentRenderingCamera != null;
            }
        }
        public bool IsRenderingMask { get; private set; }

        MaskRegistry MaskIntervalRegistry
        {
            get
            {
                if (maskIntervalRegistry == null)
                {
                    maskIntervalRegistry = new MaskRegistry();
                }
                return maskIntervalRegistry;
            }
        }

        GameObject CameraGO
        {
            get
            {
                if (cameraGO == null)
                {
                    cameraGO = new GameObject();
                    // Hidden and not saved with the scene; kept inactive with a disabled camera,
                    // and drawn through an explicit Render in RenderLayer.
                    cameraGO.hideFlags = HideFlags.HideAndDontSave;
                    cameraGO.name = string.Format("MaskRendererCamera [{0:HH:m:s}] [{1}]", DateTime.Now, cameraGO.GetInstanceID());
                    cameraGO.SetActive(false);
                    cameraGO.AddComponent<Camera>();
                }
                return cameraGO;
            }
        }

        public void RegisterMask(AlphaMaskSprite mask)
        {
            MaskIntervalRegistry.Register(mask);
        }

        public void UnregisterMask(AlphaMaskSprite mask)
        {
            MaskIntervalRegistry.Unregister(mask);
        }

        public bool IsRegistered(AlphaMaskSprite mask)
        {
            return MaskIntervalRegistry.IsRegistered(mask);
        }

        public RenderTexture GetMaskTexture(int sortingOrder, Bounds bounds)
        {
            // Warns but carries on when called outside a normal camera's pass.
            if (IsRenderingMask || !IsRendering)
            {
                Debug.LogWarning("AlphaSpriteMaskSystem::GetMaskTexture should only be called during the Masked Sprites rendering process.",
                    this);
            }

            if (needGenerateLayers)
            {
                GenerateLayers();
            }

            if (maskLayers.Count > 0)
            {
                MaskLayer layer = maskLayers.FindIntersecting(sortingOrder, bounds);
                if (layer != null)
                {
                    // A layer is rendered at most once per camera pass, because RenderLayer clears
                    // Dirty and OnCameraPostRender sets it again. If AlphaSpritesLayer is out of
                    // range, the layer stays dirty and its Texture may be null, which the caller
                    // treats as no mask.
                    if (layer.Dirty)
                    {
                        RenderLayer(layer);
                    }
                    return layer.Texture;
                }
            }
            return null;
        }

        void Clean()
        {
            maskLayers.Clear();
            DestroyCameraGO();
        }

        private void PrepareMaskRendererCamera(Camera renderingCamera, MaskLayer layer)
        {
            Camera camera = this.CameraGO.GetComponent<Camera>();
            camera.CopyFrom(renderingCamera);
            // Parenting keeps the mask camera's transform with the drawing camera.
            camera.transform.parent = renderingCamera.transform;

            // The texture matches the drawing camera's pixel size. It is replaced when that size
            // changes, for example from 1920x1080 to 1280x720, or when its GPU resource is no
            // longer created.
            if (layer.Texture == null)
            {
                layer.Texture = new RenderTexture(camera.pixelWidth, camera.pixelHeight, 0);
                layer.Texture.name = string.Format("Layer {0}", layer.SortingOrderInterval);
            }
            else if (layer.Texture.width != camera.pixelWidth || layer.Texture.height != camera.pixelHeight || !layer.Texture.IsCreated())
            {
                // Both branches free the old texture before a new one takes its place.
                if (Application.isEditor)
                {
                    DestroyImmediate(layer.Texture);
                }
                else
                {
                    Destroy(layer.Texture);
                }

                layer.Texture = new RenderTexture(camera.pixelWidth, camera.pixelHeight, 0);
                layer.Texture.name = string.Format("Layer {0}", layer.SortingOrderInterval);
            }

            camera.enabled = false;

            camera.backgroundColor = new Color(DefaultMaskColor / 255.0f, DefaultMaskColor / 255.0f, DefaultMaskColor / 255.0f, 1);
            camera.clearFlags = CameraClearFlags.SolidColor;

            camera.targetTexture = layer.Texture;
            // Culls everything except AlphaSpritesLayer; AlphaMaskSprite pre-cull moves the masks
            // that overlap CurrentRenderingSortingOrderInterval onto that layer.
            camera.cullingMask = 1 << this.AlphaSpritesLayer;
        }

        void DestroyCameraGO()
        {
            if (cameraGO != null)
            {
                cameraGO.transform.parent = null;
                if (Application.isEditor)
                {
                    DestroyImmediate(cameraGO);
                }
                else
                {
                    Destroy(cameraGO);
                }

                cameraGO = null;
            }
        }

        void MaskRegistry_IntervalRegistryChanged(object sender, EventArgs e)
        {
            needGenerateLayers = true;
        }

        void OnEnable()
        {
            // Starts with an empty layer list and no mask camera.
            this.maskLayers = new MaskLayers();
            this.Clean();

            MaskIntervalRegistry.MaskIntervalRegistryChanged += MaskRegistry_IntervalRegistryChanged;

            var allMasks = FindObjectsOfType<AlphaMaskSprite>();
            foreach (var mask in allMasks)
            {
                // Masks already tied to a system keep it. The setter registers the mask with this
                // one, so a disabled mask is unregistered again.
                if (mask.AlphaSpriteMaskSystem == null)
                {
                    mask.AlphaSpriteMaskSystem = this;
                    if (mask.isActiveAndEnabled && !IsRegistered(mask))
                    {
                        RegisterMask(mask);
                    }
                    else if (!mask.isActiveAndEnabled)
                    {
                        UnregisterMask(mask);
                    }
                }
            }

            var allSprites = FindObjectsOfType<AlphaMaskedSprite>();
            foreach (var sprite in allSprites)
            {
                if (sprite.AlphaSpriteMaskSystem == null)
                {
                    sprite.AlphaSpriteMaskSystem = this;
                }
            }

            Camera.onPreCull += OnCameraPreCull;
            Camera.onPostRender += OnCameraPostRender;

            // Builds the layers right away from the masks just registered.
            this.GenerateLayers();
        }

        private void OnDisable()
        {
            this.Clean();
            maskIntervalRegistry.MaskIntervalRegistryChanged -= MaskRegistry_IntervalRegistryChanged;

            Camera.onPreCull -= OnCameraPreCull;
            Camera.onPostRender -= OnCameraPostRender;
        }

        private void OnDestroy()
        {
            // Removes the registry's handler from every registered mask.
            MaskIntervalRegistry.Clear();
        }

        private void OnCameraPreCull(Camera cam)
        {
            // The mask camera's own passes are ignored, so currentRenderingCamera keeps pointing
            // at the drawing camera during RenderLayer.
            if (cam != this.CameraGO.GetComponent<Camera>())
            {
                currentRenderingCamera = cam;
            }
        }

        private void OnCameraPostRender(Camera cam)
        {
            if (cam == currentRenderingCamera)
            {
                currentRenderingCamera = null;
                // Marks every layer dirty, so the next camera pass renders fresh masks for its own
                // view.
                maskLayers.SetAllDirty();
            }
        }

        private void RenderLayer(MaskLayer layer)
        {
            if (!IsRendering)
            {
                Debug.LogError("SpriteAlphaMaskSystem::RenderLayer - Can't render mask layer if there is no active camera assigned.", this);
                return;
            }

            // Layers outside 0..31 can't be shifted into a culling mask, so nothing is rendered.
            if (AlphaSpritesLayer < 0 || AlphaSpritesLayer > 31)
            {
                return;
            }

            PrepareMaskRendererCamera(currentRenderingCamera, layer);

            this.CurrentRenderingSortingOrderInterval = layer.SortingOrderInterval;

            // IsRenderingMask is true only around Render(). AlphaMaskSprite pre-cull checks it to
            // switch layers, and AlphaMaskedSprite checks it to skip fetching.
            this.IsRenderingMask = true;
            this.CameraGO.GetComponent<Camera>().Render();
            // Detaching the target leaves the texture filled for the masked sprites to sample.
            this.CameraGO.GetComponent<Camera>().targetTexture = null;
            layer.Dirty = false;
            this.IsRenderingMask = false;
        }

        private void GenerateLayers()
        {
            maskLayersGenerator.GenerateLayers(MaskIntervalRegistry, maskLayers);
            needGenerateLayers = false;
        }
    }
}
