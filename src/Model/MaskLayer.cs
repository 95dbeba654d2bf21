using Talroza.SpriteAlphaMask.Core.Components;
using System;
using System.Collections.Concurrent;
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

    // Unity destroys objects only on its main thread, the one that makes the layers. A Dispose
    // from the finalizer thread leaves the texture here for the next Dispose on the main thread.
    static readonly ConcurrentQueue<RenderTexture> texturesToDestroy = new ConcurrentQueue<RenderTexture>();
    readonly int mainThreadId = Environment.CurrentManagedThreadId;

    ~MaskLayer()
    {
      Dispose();
    }

    public void Dispose()
    {
      texturesToDestroy.Enqueue(Texture);
      if (Environment.CurrentManagedThreadId != mainThreadId)
        return;
      // Unity treats a destroyed texture as null, so repeat calls do nothing; edit mode refuses
      // deferred Destroy.
      RenderTexture texture;
      while (texturesToDestroy.TryDequeue(out texture))
        if (texture != null)
          if (Application.isEditor)
            UnityEngine.Object.DestroyImmediate(texture);
          else
            UnityEngine.Object.Destroy(texture);
    }
  }
}
