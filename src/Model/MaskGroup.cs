/*
 * Holds one run of overlapping mask intervals: the masks in it, and the sorted boundaries between
 * which MaskLayersGenerator makes layers.
 */
using Talroza.SpriteAlphaMask.Core.Components;
using System.Collections.Generic;

namespace Talroza.SpriteAlphaMask.Core.Model
{
    class MaskGroup
    {
        public List<int> Limits;
        public List<AlphaMaskSprite> Masks;

        public MaskGroup()
        {
            this.Limits = new List<int>();
            this.Masks = new List<AlphaMaskSprite>();
        }
    }
}
