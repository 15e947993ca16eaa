// The engine's part and no more: a scene with a camera and each kind of placement, the frame loop,
// and a print of what each placement shows and measures.
using System;
using System.Collections.Generic;
using System.IO;
using evmevo;
using UnityEngine;
using UnityEngine.UI;

internal static class Program
{
    private static readonly Dictionary<string, List<string>> events = new Dictionary<string, List<string>>();

    private static void Main(string[] args)
    {
        EvmevoNative.MediaFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "media");
        SDK.InitializeAsync();

        var cam = new GameObject("Main Camera", typeof(Camera));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);

        var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
        quad.name = "Quad";
        quad.transform.localScale = new Vector3(4, 2, 1);
        var quadAd = Place(quad, "billboard", "red");
        quad.AddComponent<EvmevoStats>();

        var sprite = new GameObject("Sprite", typeof(SpriteRenderer));
        sprite.transform.position = new Vector3(-6, 2, 0);
        var spriteAd = Place(sprite, "billboard", "red");

        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        var rawImageAd = Place(UI(canvas, "RawImage", typeof(RawImage), new Vector3(300, 850)), "ui", "blue");
        var imageAd = Place(UI(canvas, "Image", typeof(Image), new Vector3(300, 250)), "ui", "blue");

        // The older component wants an Evmevo shader material on its RawImage.
        var older = UI(canvas, "Older RawImage", typeof(RawImage), new Vector3(1600, 850));
        var material = new Material(Shader.Find("Evmevo/Unlit"));
        material.SetOverrideTag("EvmevoShaderType", "Unlit");
        older.GetComponent<RawImage>().material = material;
        older.SetActive(false);
        var olderComponent = older.AddComponent<RawImageAnimatedTexture>();
        olderComponent.channelName = "older";
        olderComponent.channelTags = "spot";
        olderComponent.onPlaybackStartedDelegate = delegate { Log("Older RawImage", "OnPlaybackStarted"); };
        older.SetActive(true);

        Engine.Frame(60);

        var placements = new[] { quadAd, spriteAd, rawImageAd, imageAd, olderComponent.animatedTexture };
        var shownOn = new[] { quad, sprite, rawImageAd.gameObject, imageAd.gameObject, older };
        for (var i = 0; i < placements.Length; i++)
        {
            var ad = placements[i];
            List<string> fired;
            events.TryGetValue(shownOn[i].name, out fired);
            Console.WriteLine(shownOn[i].name + ": Initialized " + ad.Initialized + ", ChannelID " + ad.ChannelID + ", shows " + Shown(shownOn[i])
                + ", Angle " + ad.Angle.ToString("0.0") + ", Visibility " + ad.Visibility.ToString("0.000") + ", Viewability " + ad.Viewability.ToString("0.00")
                + ", Impressions " + ad.Impressions + ", Empties " + ad.Empties + ", events: " + string.Join(" ", fired ?? new List<string>()));
        }

        Console.WriteLine("EvmevoStats drew:");
        foreach (var drawing in GUI.drawn)
        {
            Console.WriteLine(drawing.text != null ? "box " + drawing.rect + ":\n" + drawing.text : "bar " + drawing.rect);
        }
    }

    private static EvmevoAd Place(GameObject target, string channelName, string tags)
    {
        var ad = target.AddComponent<EvmevoAd>();
        ad.SetEvmevoChannel(new EvmevoChannel { ChannelName = channelName, ChannelTags = tags, FallbackClipPath = "house.ppm" });
        ad.OnPlaybackInit += delegate { Log(target.name, "OnPlaybackInit"); };
        ad.OnPlaybackStarted += delegate { Log(target.name, "OnPlaybackStarted"); };
        ad.OnChannelImpression += delegate { Log(target.name, "OnChannelImpression"); };
        ad.OnChannelEmpty += delegate { Log(target.name, "OnChannelEmpty"); };
        return ad;
    }

    private static GameObject UI(GameObject canvas, string name, Type graphic, Vector3 position)
    {
        var go = new GameObject(name, typeof(RectTransform), graphic);
        go.transform.SetParent(canvas.transform);
        go.transform.localPosition = position;
        ((RectTransform)go.transform).sizeDelta = new Vector2(400, 200);
        return go;
    }

    private static void Log(string placement, string name)
    {
        if (!events.ContainsKey(placement)) events[placement] = new List<string>();
        events[placement].Add(name);
    }

    private static string Shown(GameObject go)
    {
        Texture texture = null;
        if (go.GetComponent<MeshRenderer>() != null) texture = go.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
        else if (go.GetComponent<SpriteRenderer>() != null) texture = go.GetComponent<SpriteRenderer>().sprite.texture;
        else if (go.GetComponent<RawImage>() != null) texture = go.GetComponent<RawImage>().texture;
        else if (go.GetComponent<Image>() != null) texture = go.GetComponent<Image>().sprite.texture;
        return texture == null ? "nothing" : Path.GetFileName(texture.name) + " " + texture.width + "x" + texture.height;
    }
}
