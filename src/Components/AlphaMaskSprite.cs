/*
 * Marks a renderer as a mask that covers a range of sorting orders, and controls which mask passes
 * can see it. On enable it registers with a SpriteAlphaMaskSystem, and on disable it unregisters.
 * Its interval setter raises an event that the system's registry forwards, so the layers get
 * rebuilt. While the system renders a mask layer, the camera pre-cull hook moves the object onto
 * or off AlphaSpritesLayer, and the post-render hook restores the saved layer.
 */
using Talroza.SpriteAlphaMask.Core.Model;
using System;
using UnityEngine;

namespace Talroza.SpriteAlphaMask.Core.Components
{
    [RequireComponent(typeof(Renderer))]
    [ExecuteInEditMode]
    public class AlphaMaskSprite : MonoBehaviour
    {
        public event EventHandler SortingOrderIntervalChanged;

        /// <summary>
        /// Layer saved in pre-cull and restored in post-render; it holds a meaningful value only
        /// between those two calls.
        /// </summary>
        int gameObjectLayer;
        Renderer renderer;

        [SerializeField] SortingOrderInterval sortingOrderInterval;
        [SerializeField] SpriteAlphaMaskSystem alphaSpriteMaskSystem;

        public SortingOrderInterval SortingOrderInterval
        {
            get { return sortingOrderInterval; }
            set
            {
                // Only a real change raises the event, so assigning the same interval doesn't
                // force a layer rebuild. Writing the serialized field directly skips this setter
                // and raises nothing.
                if (!sortingOrderInterval.Equals(value))
                {
                    sortingOrderInterval = value;
                    if (SortingOrderIntervalChanged != null)
                    {
                        SortingOrderIntervalChanged(this, new EventArgs());
                    }
                }
            }
        }

        public Bounds MaskBounds
        {
            get
            {
                // World-space renderer bounds, which MaskLayers.FindIntersecting tests against a
                // masked sprite's bounds.
                return renderer.bounds;
            }
        }

        public SpriteAlphaMaskSystem AlphaSpriteMaskSystem
        {
            get
            {
                return alphaSpriteMaskSystem;
            }
            set
            {
                // Moves the registration: the old system drops this mask before the new one takes
                // it, and the IsRegistered checks keep either from adding it twice.
                if (alphaSpriteMaskSystem != value)
                {
                    if (alphaSpriteMaskSystem != null && alphaSpriteMaskSystem.IsRegistered(this))
                    {
                        alphaSpriteMaskSystem.UnregisterMask(this);
                    }

                    alphaSpriteMaskSystem = value;
                    if (value != null && !value.IsRegistered(this))
                    {
                        value.RegisterMask(this);
                    }
                }
            }
        }

        private void Reset()
        {
        }

        private void OnEnable()
        {
            renderer = GetComponent<Renderer>();

            // Assigning through the property registers the mask with the found or created system,
            // so only an already set system needs an explicit RegisterMask.
            if (AlphaSpriteMaskSystem == null)
            {
                AlphaSpriteMaskSystem = SpriteAlphaMaskSystem.GetOrCreateInstance();
            }
            else if (!AlphaSpriteMaskSystem.IsRegistered(this))
            {
                AlphaSpriteMaskSystem.RegisterMask(this);
            }

            // These static camera events fire for every camera, including the system's hidden mask
            // camera.
            Camera.onPreCull += OnCameraPreCull;
            Camera.onPostRender += OnCameraPostRender;
        }

        private void OnDisable()
        {
            if (AlphaSpriteMaskSystem != null)
            {
                AlphaSpriteMaskSystem.UnregisterMask(this);
            }

            Camera.onPreCull -= OnCameraPreCull;
            Camera.onPostRender -= OnCameraPostRender;
        }

        private void OnCameraPreCull(Camera cam)
        {
            if (AlphaSpriteMaskSystem != null && AlphaSpriteMaskSystem.IsRenderingMask)
            {
                var currentSortingOrderInterval = AlphaSpriteMaskSystem.CurrentRenderingSortingOrderInterval;
                gameObjectLayer = gameObject.layer;
                gameObject.layer = AlphaSpriteMaskSystem.AlphaSpritesLayer;
                int unSelectedLayer;
                // If the object already sits on AlphaSpritesLayer, the next layer index is used to
                // hide it, wrapping 31 to 0.
                if (gameObjectLayer == AlphaSpriteMaskSystem.AlphaSpritesLayer)
                {
                    unSelectedLayer = (gameObjectLayer + 1) % 32;
                }
                else
                {
                    unSelectedLayer = gameObjectLayer;
                }

                // Inclusive overlap test: a mask [2,6] against layer [5,8] gives 2 <= 8 and 6 >=
                // 5, so it is drawn into that layer's mask, while [9,12] is not.
                if (SortingOrderInterval.From <= currentSortingOrderInterval.To && SortingOrderInterval.To >= currentSortingOrderInterval.From)
                {
                    gameObject.layer = AlphaSpriteMaskSystem.AlphaSpritesLayer;
                }
                else
                {
                    gameObject.layer = unSelectedLayer;
                }
            }
        }

        private void OnWillRenderObject()
        {
        }

        private void OnCameraPostRender(Camera cam)
        {
            if (AlphaSpriteMaskSystem != null)
            {
                // Restores only after mask passes, which are the only passes in which pre-cull
                // changed the layer.
                if (AlphaSpriteMaskSystem.IsRenderingMask)
                {
                    gameObject.layer = gameObjectLayer;
                }
            }
        }

        private void OnValidate()
        {
        }
    }
}
