/*
 * Ordered list of MaskLayer entries built by MaskLayersGenerator, with lookup by sorting order and
 * bounds and a way to mark every layer dirty at once.
 */
using Talroza.SpriteAlphaMask.Core.Components;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talroza.SpriteAlphaMask.Core.Model
{
    class MaskLayers : IDisposable
    {
        List<MaskLayer> layers;

        public MaskLayers()
        {
            layers = new List<MaskLayer>();
        }

        ~MaskLayers()
        {
            this.Dispose();
        }

        /// <summary>
        /// Disposes each layer before dropping it; Dispose and the finalizer both go through here.
        /// </summary>
        public void Clear()
        {
            foreach (var layer in layers)
            {
                layer.Dispose();
            }
            layers.Clear();
        }

        public void Add(MaskLayer layer)
        {
            this.layers.Add(layer);
        }

        public MaskLayer this[int index]
        {
            get { return layers[index]; }
            set { layers[index] = value; }
        }

        public int Count { get { return layers.Count; } }

        public void SetAllDirty()
        {
            foreach (var layer in this.layers)
            {
                layer.Dirty = true;
            }
        }

        /// <summary>
        /// Returns the first layer whose inclusive interval holds sortingOrder and which has a mask
        /// whose bounds intersect the given bounds, or null if none does. Adjacent layers share
        /// boundary values, so with layers [0,3] and [3,5], order 3 hits [0,3] first if a mask
        /// there intersects.
        /// </summary>
        public MaskLayer FindIntersecting(int sortingOrder, Bounds bounds)
        {
            return layers.Find(delegate (MaskLayer layer) {
                return sortingOrder >= layer.SortingOrderInterval.From
                    && sortingOrder <= layer.SortingOrderInterval.To
                    && layer.Masks.Find((ams) => ams.MaskBounds.Intersects(bounds)) != null;
            });
        }

        public void Dispose()
        {
            this.Clear();
        }
    }
}
