using System;
using System.Collections.Generic;
using System.Linq;
using Talroza.SpriteAlphaMask.Core.Components;
using Talroza.SpriteAlphaMask.Core.Model;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpriteAlphaMask.Tests
{
    /// <summary>
    /// Builds a small scene in the engine stand-in, whose scene and camera callbacks are static,
    /// and destroys all of it afterwards.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        public const int AlphaSpritesLayer = 8;

        readonly List<GameObject> created = new List<GameObject>();
        protected readonly Camera MainCamera;

        protected SceneTest()
        {
            MainCamera = Create("Main Camera").AddComponent<Camera>();
        }

        protected GameObject Create(string name)
        {
            var go = new GameObject();
            go.name = name;
            created.Add(go);
            return go;
        }

        protected Renderer SpriteObject(string name, int sortingOrder, float x)
        {
            var renderer = Create(name).AddComponent<Renderer>();
            renderer.sortingOrder = sortingOrder;
            renderer.bounds = new Bounds(new Vector3(x, 0, 0), new Vector3(4, 4, 0));
            return renderer;
        }

        /// <summary>
        /// A mask as the engine enables it, with the layer index set on its system.
        /// </summary>
        protected AlphaMaskSprite Mask(string name, int from, int to, float x = 0)
        {
            var mask = SpriteObject(name, from, x).gameObject.AddComponent<AlphaMaskSprite>();
            mask.SortingOrderInterval = new SortingOrderInterval(from, to);
            mask.AlphaSpriteMaskSystem.AlphaSpritesLayer = AlphaSpritesLayer;
            return mask;
        }

        protected AlphaMaskedSprite Masked(string name, int sortingOrder, float x = 0)
        {
            return SpriteObject(name, sortingOrder, x).gameObject.AddComponent<AlphaMaskedSprite>();
        }

        /// <summary>
        /// Renders a frame with the main camera and returns the other cameras that rendered in it.
        /// </summary>
        protected List<Camera> RenderFrame()
        {
            var maskCameras = new List<Camera>();
            Camera.CameraCallback record = cam => { if (cam != MainCamera) maskCameras.Add(cam); };
            Camera.onPreCull += record;
            try
            {
                MainCamera.Render();
            }
            finally
            {
                Camera.onPreCull -= record;
            }
            return maskCameras;
        }

        protected static Texture MaskTexture(Component sprite)
        {
            var properties = new MaterialPropertyBlock();
            sprite.GetComponent<Renderer>().GetPropertyBlock(properties);
            return properties.GetTexture("_AlphaSpriteMaskTex");
        }

        /// <summary>
        /// The texture's name and the masks drawn into it, or "white".
        /// </summary>
        protected static string Describe(Component sprite)
        {
            var texture = MaskTexture(sprite);
            if (texture == Texture2D.whiteTexture)
            {
                return "white";
            }
            var drawn = ((RenderTexture)texture).drawnRenderers.Select(r => r.gameObject.name).OrderBy(n => n);
            return texture.name + " <- " + string.Join(", ", drawn);
        }

        public void Dispose()
        {
            foreach (var go in Enumerable.Reverse(created))
            {
                UnityEngine.Object.Destroy(go);
            }
            foreach (var system in UnityEngine.Object.FindObjectsOfType<SpriteAlphaMaskSystem>())
            {
                UnityEngine.Object.Destroy(system.gameObject);
            }
        }
    }
}
