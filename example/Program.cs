// Plays the engine's part for a small scene: creates the objects, renders one frame with the
// main camera and prints the mask texture that each masked sprite got.
using System;
using System.Linq;
using Talroza.SpriteAlphaMask.Core.Components;
using Talroza.SpriteAlphaMask.Core.Model;
using UnityEngine;

static class Program
{
    /// <summary>
    /// The box is 4 wide around (x, 0), and Bounds.Intersects counts touching as overlap. Objects
    /// at x 0 and 1 therefore meet, while one at x 100, spanning 98 to 102, meets none.
    /// </summary>
    static GameObject SpriteObject(string name, int sortingOrder, float x)
    {
        var go = new GameObject();
        go.name = name;
        var renderer = go.AddComponent<Renderer>();
        renderer.sortingOrder = sortingOrder;
        renderer.bounds = new Bounds(new Vector3(x, 0, 0), new Vector3(4, 4, 0));
        return go;
    }

    static void AddMask(string name, int from, int to, float x)
    {
        // The mask's renderer sits at the start of its interval.
        SpriteObject(name, from, x).AddComponent<AlphaMaskSprite>().SortingOrderInterval = new SortingOrderInterval(from, to);
    }

    static void Main()
    {
        var camera = new GameObject();
        camera.name = "Main Camera";
        var mainCamera = camera.AddComponent<Camera>();

        AddMask("Mask A", 0, 10, 0);
        AddMask("Mask B", 5, 15, 1);
        AddMask("Mask C", 20, 30, 0);
        // The layer index goes on the system the masks already use; while it is -1 nothing is
        // drawn and every sprite prints white.
        SpriteAlphaMaskSystem.GetOrCreateInstance().AlphaSpritesLayer = 8;

        var sprites = new[]
        {
            SpriteObject("Sprite at order 3", 3, 0),
            SpriteObject("Sprite at order 12", 12, 1),
            SpriteObject("Sprite at order 25", 25, 0),
            SpriteObject("Sprite at order 3 far from the masks", 3, 100),
            SpriteObject("Sprite at order 17", 17, 0),
        };
        foreach (var sprite in sprites)
        {
            sprite.AddComponent<AlphaMaskedSprite>();
        }

        mainCamera.Render();

        foreach (var sprite in sprites)
        {
            var properties = new MaterialPropertyBlock();
            sprite.GetComponent<Renderer>().GetPropertyBlock(properties);
            // Anything that isn't a RenderTexture, such as the white texture or no texture, prints
            // "white". The overloaded == also treats a destroyed render texture as null.
            var texture = properties.GetTexture("_AlphaSpriteMaskTex");
            var renderTexture = texture as RenderTexture;
            Console.WriteLine("{0}: {1}", sprite.name, renderTexture == null ? "white"
                : string.Format("{0} <- {1}", texture.name, string.Join(", ", renderTexture.drawnRenderers.Select(r => r.gameObject.name))));
        }
    }
}
