/*
 * Checks two guards of the mask lookup: while the mask layer index is -1 no mask camera renders
 * and sprites stay white, and a lookup outside a render pass returns null after logging a warning
 * and an error.
 */
using System;
using System.IO;
using Xunit;

namespace SpriteAlphaMask.Tests
{
    /// <summary>
    /// The guards that the texture lookup rests on.
    /// </summary>
    public class RuleTests : SceneTest
    {
        [Fact]
        public void NothingIsDrawnWhileTheMaskLayerIndexIsUnset()
        {
            var mask = Mask("A", 0, 10);
            mask.AlphaSpriteMaskSystem.AlphaSpritesLayer = -1;
            var sprite = Masked("sprite", 5);
            Assert.Empty(RenderFrame());
            Assert.Equal("white", Describe(sprite));
        }

        [Fact]
        public void ALookupOutsideAPassWarnsAndRendersNothing()
        {
            var mask = Mask("A", 0, 10);
            var output = new StringWriter();
            var errors = new StringWriter();
            var previousOutput = Console.Out;
            var previousErrors = Console.Error;
            Console.SetOut(output);
            Console.SetError(errors);
            try
            {
                Assert.Null(mask.AlphaSpriteMaskSystem.GetMaskTexture(5, mask.MaskBounds));
            }
            finally
            {
                Console.SetOut(previousOutput);
                Console.SetError(previousErrors);
            }
            Assert.Contains("should only be called during the Masked Sprites rendering process", output.ToString());
            Assert.Contains("Can't render mask layer if there is no active camera", errors.ToString());
        }
    }
}
