/*
 * Stores the registered masks keyed by instance ID. It raises one change event when a mask is
 * added, removed or changes its interval, and the system uses that event to flag its layers for
 * rebuilding.
 */
using Talroza.SpriteAlphaMask.Core.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talroza.SpriteAlphaMask.Core.Model
{
    class MaskRegistry
    {
        public event EventHandler MaskIntervalRegistryChanged;

        Dictionary<int, AlphaMaskSprite> registeredMasks;

        public MaskRegistry()
        {
            registeredMasks = new Dictionary<int, AlphaMaskSprite>(100);
        }

        public void Register(AlphaMaskSprite mask)
        {
            // Dictionary.Add throws on a duplicate ID, so callers check IsRegistered first.
            registeredMasks.Add(mask.GetInstanceID(), mask);
            mask.SortingOrderIntervalChanged += AlphaSpriteMask_SortingOrderIntervalChanged;
            OnMaskIntervalRegistryChanged();
        }

        public void Unregister(AlphaMaskSprite mask)
        {
            // Removing a mask that is not registered throws nothing, but the change event is still
            // raised.
            registeredMasks.Remove(mask.GetInstanceID());
            mask.SortingOrderIntervalChanged -= AlphaSpriteMask_SortingOrderIntervalChanged;
            OnMaskIntervalRegistryChanged();
        }

        public bool IsRegistered(AlphaMaskSprite mask)
        {
            return registeredMasks.ContainsKey(mask.GetInstanceID());
        }

        public void Clear()
        {
            // Unsubscribes without raising the change event.
            foreach (var mask in registeredMasks.Values)
            {
                mask.SortingOrderIntervalChanged -= AlphaSpriteMask_SortingOrderIntervalChanged;
            }
            registeredMasks.Clear();
        }

        void AlphaSpriteMask_SortingOrderIntervalChanged(object sender, EventArgs e)
        {
            OnMaskIntervalRegistryChanged();
        }

        void OnMaskIntervalRegistryChanged()
        {
            if (MaskIntervalRegistryChanged != null)
            {
                MaskIntervalRegistryChanged(this, new EventArgs());
            }
        }

        public List<AlphaMaskSprite> Masks { get { return registeredMasks.Values.ToList(); } }
    }
}
