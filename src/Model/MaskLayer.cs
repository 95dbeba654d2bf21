using Talroza.SpriteAlphaMask.Core.Components;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talroza.SpriteAlphaMask.Core.Model
{
  [Serializable]
  class MaskLayer : IDisposable
  {
    public List<AlphaMaskSprite> Masks;
    public SortingOrderInterval SortingOrderInterval;
    public RenderTexture Texture;
    public bool Dirty;

    ~MaskLayer()
    {
      Dispose();
    }

    public void Dispose()
    {
      // Unity treats a destroyed texture as null, so repeat calls do nothing; edit mode refuses
      // deferred Destroy.
      if (Texture != null)
        if (Application.isEditor)
          UnityEngine.Object.DestroyImmediate(Texture);
        else
          UnityEngine.Object.Destroy(Texture);
    }
  }
}
