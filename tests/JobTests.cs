using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Talroza.SpriteAlphaMask.Core.Components;
using Talroza.SpriteAlphaMask.Core.Model;
using UnityEngine;
using Xunit;

namespace SpriteAlphaMask.Tests
{
    /// <summary>
    /// One test for each job in JOBS.md, through the components as the engine joins them.
    /// </summary>
    public class JobTests : SceneTest
    {
        [Fact]
        public void TheSystemIsCreatedOnceAndAnEnabledSystemTakesOverMasksWithoutOne()
        {
            // Adding the mask already yields a system, which Mask reads to set the layer index, so
            // GetOrCreateInstance must hand back that same one and not make a second.
            var mask = Mask("mask", 0, 10);
            var sprite = Masked("sprite", 5);
            var system = SpriteAlphaMaskSystem.GetOrCreateInstance();
            Assert.Equal("Mask System", system.gameObject.name);
            Assert.Same(system, mask.AlphaSpriteMaskSystem);
            Assert.Same(system, sprite.AlphaSpriteMaskSystem);
            Assert.Single(Object.FindObjectsOfType<SpriteAlphaMaskSystem>());

            Object.Destroy(system.gameObject);
            var newSystem = Create("New System").AddComponent<SpriteAlphaMaskSystem>();
            Assert.Same(newSystem, SpriteAlphaMaskSystem.GetOrCreateInstance());
            Assert.Same(newSystem, mask.AlphaSpriteMaskSystem);
            Assert.True(newSystem.IsRegistered(mask));
            Assert.Same(newSystem, sprite.AlphaSpriteMaskSystem);
        }

        [Fact]
        public void EnablingDisablingAndReassigningAMaskMovesItsRegistration()
        {
            var mask = Mask("mask", 0, 10);
            var system = mask.AlphaSpriteMaskSystem;
            Assert.True(system.IsRegistered(mask));
            mask.enabled = false;
            Assert.False(system.IsRegistered(mask));
            mask.enabled = true;
            Assert.True(system.IsRegistered(mask));

            var other = Create("Other System").AddComponent<SpriteAlphaMaskSystem>();
            mask.AlphaSpriteMaskSystem = other;
            Assert.False(system.IsRegistered(mask));
            Assert.True(other.IsRegistered(mask));
        }

        [Fact]
        public void ANewIntervalRegeneratesTheLayersAndTheSameIntervalKeepsThem()
        {
            var mask = Mask("mask", 0, 10);
            var sprite = Masked("sprite", 7);
            MainCamera.Render();
            var first = MaskTexture(sprite);
            Assert.Equal("Layer [0,10] <- mask", Describe(sprite));

            // An interval equal to the current one must keep the layer, so the texture is checked
            // by reference.
            mask.SortingOrderInterval = new SortingOrderInterval(0, 10);
            MainCamera.Render();
            Assert.Same(first, MaskTexture(sprite));

            mask.SortingOrderInterval = new SortingOrderInterval(5, 20);
            MainCamera.Render();
            Assert.Equal("Layer [5,20] <- mask", Describe(sprite));
            // first == null goes through the engine's overloaded ==, which counts a destroyed
            // texture as null, where Assert.Null would see only a live reference.
            Assert.True(first == null);
        }

        [Fact]
        public void ChainedMasksSplitAtEveryBoundaryAndDisjointMasksFormAnotherGroup()
        {
            Mask("A", 0, 10);
            Mask("B", 5, 15, 50);
            Mask("C", 15, 25, 100);
            Mask("D", 40, 50);
            var sprites = new[] { Masked("5", 5), Masked("12", 12), Masked("15", 15, 100), Masked("45", 45), Masked("35", 35) };
            // Describe sorts the mask names, so the lists are alphabetical, not in drawing order.
            // Sprite 35 lies in no interval, and D forms its own group because 40 is past C's 25.
            MainCamera.Render();
            // Inclusive: C touches B at 15, so it chains into the first group and joins [10,15],
            // where it is the only mask over sprite 15; A, the only mask over sprite 12, touches
            // [10,15] at 10. Order 5 takes the first layer that holds it.
            Assert.Equal(new[] { "Layer [0,5] <- A, B", "Layer [10,15] <- A, B, C", "Layer [10,15] <- A, B, C", "Layer [40,50] <- D", "white" },
                sprites.Select(Describe));
        }

        [Fact]
        public void ALayerIsRenderedOncePerPassWithOnlyItsOverlappingMasksMovedOntoTheMaskLayer()
        {
            var a = Mask("A", 0, 10);
            var c = Mask("C", 20, 30);
            // Already on the mask layer, so it must be moved off it while [0,10] is drawn.
            c.gameObject.layer = AlphaSpritesLayer;
            var sprites = new[] { Masked("1", 3), Masked("2", 4), Masked("far", 3, 100) };
            // Only [0,10] holds sprites, so one mask camera renders, and C's [20,30] is never
            // drawn. The sprite at x 100 overlaps no mask box and stays white.
            Assert.Single(RenderFrame());
            Assert.Same(MaskTexture(sprites[0]), MaskTexture(sprites[1]));
            Assert.Equal("Layer [0,10] <- A", Describe(sprites[0]));
            Assert.Equal("white", Describe(sprites[2]));
            Assert.Equal(0, a.gameObject.layer);
            Assert.Equal(AlphaSpritesLayer, c.gameObject.layer);

            // Dirty again after the pass, so the next frame renders the layer again.
            Assert.Single(RenderFrame());
        }

        [Fact]
        public void AMaskedSpriteGetsItsTextureOnlyInAPassAndItsOriginalBlockBackWhenDisabled()
        {
            Mask("A", 0, 10);
            var renderer = SpriteObject("sprite", 5, 0);
            var original = new MaterialPropertyBlock();
            original.SetTexture("_MainTex", Texture2D.whiteTexture);
            renderer.SetPropertyBlock(original);
            var sprite = renderer.gameObject.AddComponent<AlphaMaskedSprite>();

            MainCamera.Render();
            Assert.Equal("Layer [0,10] <- A", Describe(sprite));

            // With the system disabled, the next render gives the sprite the white texture instead
            // of a layer.
            sprite.AlphaSpriteMaskSystem.enabled = false;
            MainCamera.Render();
            Assert.Equal("white", Describe(sprite));

            // Disabling the sprite must restore the block it had before: _MainTex comes back and
            // the mask texture key is gone.
            sprite.enabled = false;
            var properties = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(properties);
            Assert.Null(properties.GetTexture("_AlphaSpriteMaskTex"));
            Assert.Same(Texture2D.whiteTexture, properties.GetTexture("_MainTex"));
        }

        [Fact]
        public void DisablingTheSystemDestroysTexturesAndCameraAndDestroyingItUnhooksTheMasks()
        {
            var mask = Mask("A", 0, 10);
            var sprite = Masked("sprite", 5);
            var maskCamera = Assert.Single(RenderFrame());
            var texture = MaskTexture(sprite);
            Assert.True(texture != null);

            // A layer collected without Dispose leaves its texture to a Dispose on the main thread.
            var collected = TextureOfACollectedLayer();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            Assert.True(collected != null);

            var system = mask.AlphaSpriteMaskSystem;
            // Disabling must destroy the layer textures, including the dropped layer's, and the
            // mask camera.
            system.enabled = false;
            Assert.True(texture == null);
            Assert.True(collected == null);
            Assert.True(maskCamera == null);

            // The private SortingOrderIntervalChanged field holds a handler while a system follows
            // the mask; destroying the system's GameObject must leave it null.
            var intervalChanged = typeof(AlphaMaskSprite).GetField("SortingOrderIntervalChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.NotNull(intervalChanged.GetValue(mask));
            Object.Destroy(system.gameObject);
            Assert.Null(intervalChanged.GetValue(mask));
        }

        /// <summary>
        /// NoInlining keeps the layer out of the test's own frame, so nothing reachable refers to
        /// it when the GC runs; only its texture is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static RenderTexture TextureOfACollectedLayer()
        {
            // The layer is built by reflection from the system's assembly and given a 4 by 4
            // texture in its Texture field.
            var layer = System.Activator.CreateInstance(typeof(SpriteAlphaMaskSystem).Assembly.GetType("Talroza.SpriteAlphaMask.Core.Model.MaskLayer"));
            var texture = new RenderTexture(4, 4, 0);
            layer.GetType().GetField("Texture").SetValue(layer, texture);
            return texture;
        }
    }
}
