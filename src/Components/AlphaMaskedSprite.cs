/*
 * Feeds a sprite's shader the mask texture that matches its sorting order and bounds, setting it
 * under _AlphaSpriteMaskTex through a MaterialPropertyBlock on each camera render. It snapshots
 * the renderer's property block on enable and puts it back on disable. Whenever no mask applies,
 * it falls back to Texture2D.whiteTexture.
 */
using UnityEngine;

namespace Talroza.SpriteAlphaMask.Core.Components
{
    [RequireComponent(typeof(Renderer))]
    [ExecuteInEditMode]
    public class AlphaMaskedSprite : MonoBehaviour
    {
        public SpriteAlphaMaskSystem AlphaSpriteMaskSystem;

        private Renderer renderer;
        private MaterialPropertyBlock originalPropertyBlock;
        private MaterialPropertyBlock rendererPropertyBlock = null;
        /// <summary>
        /// Created lazily and reused on each render; OnDisable drops it, so a fresh block is made
        /// after re-enabling.
        /// </summary>
        private MaterialPropertyBlock RendererPropertyBlock
        {
            get
            {
                if (rendererPropertyBlock == null)
                {
                    rendererPropertyBlock = new MaterialPropertyBlock();
                }
                return rendererPropertyBlock;
            }
        }

        private void OnEnable()
        {
            renderer = GetComponent<Renderer>();
            originalPropertyBlock = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(originalPropertyBlock);

            if (AlphaSpriteMaskSystem == null)
            {
                AlphaSpriteMaskSystem = SpriteAlphaMaskSystem.GetOrCreateInstance();
            }
        }

        private void OnDisable()
        {
            renderer.SetPropertyBlock(originalPropertyBlock);
            originalPropertyBlock = null;
            rendererPropertyBlock = null;
        }

        private void Reset()
        {
            if (AlphaSpriteMaskSystem == null)
            {
                // Reset only looks up an existing system; creating one waits for OnEnable.
                AlphaSpriteMaskSystem = FindObjectOfType<SpriteAlphaMaskSystem>();
            }
        }

        private void OnWillRenderObject()
        {
            // Clearing and then reading the renderer's block keeps its other properties while the
            // mask texture is replaced.
            RendererPropertyBlock.Clear();
            renderer.GetPropertyBlock(RendererPropertyBlock);

            // Only a pass by a normal camera fetches a mask; during a mask pass, or with no
            // tracked camera, the white texture is used.
            if (AlphaSpriteMaskSystem != null && !AlphaSpriteMaskSystem.IsRenderingMask && AlphaSpriteMaskSystem.IsRendering)
            {
                var rt = AlphaSpriteMaskSystem.GetMaskTexture(renderer.sortingOrder, renderer.bounds);
                if (rt != null)
                {
                    RendererPropertyBlock.SetTexture("_AlphaSpriteMaskTex", rt);
                }
                else
                {
                    RendererPropertyBlock.SetTexture("_AlphaSpriteMaskTex", Texture2D.whiteTexture);
                }
            }
            else
            {
                RendererPropertyBlock.SetTexture("_AlphaSpriteMaskTex", Texture2D.whiteTexture);
            }

            renderer.SetPropertyBlock(RendererPropertyBlock);
        }
    }
}
