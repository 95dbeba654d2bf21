/*
 * Turns the registered masks' sorting-order intervals into mask layers. GenerateGroups sorts the
 * masks by From and merges each mask that overlaps the current group's span into one MaskGroup,
 * collecting every distinct From and To as limits. GenerateLayers then makes one layer for each
 * pair of neighbouring limits, holding every group mask that overlaps that pair.
 */
using Talroza.SpriteAlphaMask.Core.Components;
using System.Collections.Generic;
using UnityEngine;

namespace Talroza.SpriteAlphaMask.Core.Model
{
    class MaskLayersGenerator
    {
        class SortingOrderIntervalComparer : IComparer<AlphaMaskSprite>
        {
            public int Compare(AlphaMaskSprite x, AlphaMaskSprite y)
            {
                return x.SortingOrderInterval.From.CompareTo(y.SortingOrderInterval.From);
            }
        }

        public MaskLayersGenerator()
        {
        }

        public void GenerateLayers(MaskRegistry maskRegistry, MaskLayers maskLayers)
        {
            maskLayers.Clear();
            // Masks returns a new list, so the sort in GenerateGroups leaves the registry
            // untouched.
            var sortedMasks = maskRegistry.Masks;
            if (sortedMasks.Count > 0)
            {
                var maskGroups = GenerateGroups(sortedMasks);
                foreach (var group in maskGroups)
                {
                    // Trace: masks [0,5] and [3,8] give limits 0,3,5,8 and layers [0,3], [3,5] and
                    // [5,8], each holding both masks. A lone [10,12] gives one layer. A mask whose
                    // From equals its To still yields two limits and one layer.
                    int from = group.Limits[0];
                    for (int i = 1; i < group.Limits.Count; i++)
                    {
                        var orderedMasks = new List<AlphaMaskSprite>();
                        foreach (var mask in group.Masks)
                        {
                            if (mask.SortingOrderInterval.To >= from && mask.SortingOrderInterval.From <= group.Limits[i])
                            {
                                orderedMasks.Add(mask);
                            }
                        }
                        maskLayers.Add(new MaskLayer
                        {
                            Masks = orderedMasks,
                            Dirty = true,
                            SortingOrderInterval = new SortingOrderInterval(from, group.Limits[i]),
                        });
                        from = group.Limits[i];
                    }
                }
            }
        }

        List<MaskGroup> GenerateGroups(List<AlphaMaskSprite> masks)
        {
            // Sorted by From, so once a mask starts after the group's last limit, no later mask
            // can overlap that group, and a new group begins.
            masks.Sort(new SortingOrderIntervalComparer());
            var result = new List<MaskGroup>();
            MaskGroup currentMaskGroup = new MaskGroup();
            // Seeded with the first mask's bounds; the loop still adds that mask to Masks.
            currentMaskGroup.Limits.Add(masks[0].SortingOrderInterval.From);
            currentMaskGroup.Limits.Add(masks[0].SortingOrderInterval.To);
            foreach (var mask in masks)
            {
                if (mask.SortingOrderInterval.From <= currentMaskGroup.Limits[currentMaskGroup.Limits.Count - 1]
                    && mask.SortingOrderInterval.To >= currentMaskGroup.Limits[0])
                {
                    currentMaskGroup.Masks.Add(mask);
                    // Limits stay sorted, so the first and last entries are the group's span.
                    if (!currentMaskGroup.Limits.Contains(mask.SortingOrderInterval.From) && mask.SortingOrderInterval.From != currentMaskGroup.Limits[0])
                    {
                        currentMaskGroup.Limits.Add(mask.SortingOrderInterval.From);
                    }
                    if (!currentMaskGroup.Limits.Contains(mask.SortingOrderInterval.To) && mask.SortingOrderInterval.To != currentMaskGroup.Limits[currentMaskGroup.Limits.Count - 1])
                    {
                        currentMaskGroup.Limits.Add(mask.SortingOrderInterval.To);
                    }
                    currentMaskGroup.Limits.Sort();
                }
                else
                {
                    result.Add(currentMaskGroup);
                    currentMaskGroup = new MaskGroup();
                    currentMaskGroup.Masks.Add(mask);
                    currentMaskGroup.Limits.Add(mask.SortingOrderInterval.From);
                    currentMaskGroup.Limits.Add(mask.SortingOrderInterval.To);
                }
            }
            result.Add(currentMaskGroup);
            return result;
        }
    }
}
