/*
 * Base class for the plug-in tests that stages what a game would do around it. The constructor
 * starts collecting every log message. Each test then calls Start or StartWithConfig, which resets
 * the engine, builds a temporary media folder holding a config and the chosen sample creatives,
 * points the native core at it, initializes the SDK and adds a main camera. Dispose undoes this:
 * it stops collecting logs, resets the engine and deletes the folder. The other helpers build
 * targets, place channels, run frames and read back results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using evmevo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evmevo.Tests
{
    /// <summary>
    /// What a game does around the plug-in: a fresh scene with a main camera at z -10 looking at the
    /// origin, a media folder with some of the sample creatives, SDK.InitializeAsync, and frames.
    /// </summary>
    public abstract class Scene : IDisposable
    {
        /// <summary>
        /// The config limits Start writes, from which the tests' expected figures follow; for
        /// example, 1.5 seconds into a 5-second image fills the playback bar to 0.3.
        /// </summary>
        protected const string Limits = "\"maxAngle\":60,\"minVisibility\":0.01,\"minViewability\":0.5,\"impressionSeconds\":1,\"imageSeconds\":5,\"videoFps\":10";
        /// <summary>Screen pixels a world unit at the origin covers: 540 / tan(30°) / 10.</summary>
        protected const float PixelsPerUnit = 93.5307f;
        /// <summary>
        /// Visibility is a placement's on-screen area divided by these 1920 by 1080 pixels.
        /// </summary>
        protected const float ScreenArea = 1920f * 1080f;

        protected readonly List<string> Logs = new List<string>();
        private string _media;

        /// <summary>
        /// Subscribing in the constructor catches messages logged while a test builds its scene,
        /// before Start runs.
        /// </summary>
        protected Scene() { Application.logMessageReceived += OnLog; }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            // Resetting the engine here keeps scene objects and state from carrying over into the
            // next test.
            Engine.Reset();
            Directory.Delete(_media, true);
        }

        protected void Start(params string[] ads) { StartWithConfig("{" + Limits + "}", ads); }

        protected void StartWithConfig(string config, params string[] ads)
        {
            // Reset first so that objects and SDK state from any earlier start are gone before the
            // new folder is used.
            Engine.Reset();
            // A new folder with a GUID name under the temp path, so no two runs share files.
            _media = Path.Combine(Path.GetTempPath(), "evmevo-" + Guid.NewGuid().ToString("N"));
            var sample = Path.Combine(AppContext.BaseDirectory, "media");
            Directory.CreateDirectory(Path.Combine(_media, "ads"));
            File.WriteAllText(Path.Combine(_media, "config.json"), config);
            // house.ppm is copied for every test, alongside only the creatives the test names.
            File.Copy(Path.Combine(sample, "house.ppm"), Path.Combine(_media, "house.ppm"));
            foreach (var ad in ads)
            {
                var from = Path.Combine(sample, "ads", ad);
                var to = Path.Combine(_media, "ads", ad);
                // A name is copied as a single file unless it is a folder in the samples; for a
                // folder, its top-level files are copied but not its subfolders.
                if (!Directory.Exists(from)) File.Copy(from, to);
                else
                {
                    Directory.CreateDirectory(to);
                    foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
                }
            }

            // The folder is set before InitializeAsync so the SDK reads this config and these
            // creatives.
            EvmevoNative.MediaFolder = _media;
            SDK.InitializeAsync();
            // Tagged MainCamera so it becomes the scene's main camera; at z -10 it faces along +Z
            // toward the origin, where PixelsPerUnit holds.
            var cam = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            cam.transform.position = new Vector3(0, 0, -10);
        }

        /// <summary>
        /// Seconds are turned into a whole number of frames at the capture step; if
        /// captureDeltaTime were 0.02, 1.5 seconds would run 75 frames.
        /// </summary>
        protected static void Seconds(float seconds) { Engine.Frame((int)Math.Round(seconds / Time.captureDeltaTime)); }

        protected static EvmevoAd Place(GameObject target, EvmevoChannel channel)
        {
            var ad = target.AddComponent<EvmevoAd>();
            // The channel is set straight after the component is added, before any frame runs.
            ad.SetEvmevoChannel(channel);
            return ad;
        }

        protected static GameObject Primitive(PrimitiveType type, Vector3 scale)
        {
            var go = GameObject.CreatePrimitive(type);
            go.transform.localScale = scale;
            return go;
        }

        protected static GameObject Canvas() { return new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)); }

        /// <summary>A UI element whose centre is at the given screen pixel.</summary>
        protected static GameObject UI(GameObject canvas, Type graphic, float x, float y, float width, float height)
        {
            var go = new GameObject(graphic.Name, typeof(RectTransform), graphic);
            go.transform.SetParent(canvas.transform);
            // The local position is taken as the screen pixel the element is centred on.
            go.transform.localPosition = new Vector3(x, y, 0);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            return go;
        }

        /// <summary>The names of the placement's events, as they fire.</summary>
        protected static List<string> Record(EvmevoAd ad)
        {
            var fired = new List<string>();
            ad.OnPlaybackInit += () => fired.Add("Init");
            ad.OnPlaybackStarted += () => fired.Add("Started");
            ad.OnPlaybackComplete += () => fired.Add("Complete");
            ad.OnPlaybackMaximize += () => fired.Add("Maximize");
            ad.OnChannelImpression += () => fired.Add("Impression");
            ad.OnChannelEmpty += () => fired.Add("Empty");
            return fired;
        }

        /// <summary>
        /// Uses an absolute tolerance of 0.00001 for computed screen shares.
        /// </summary>
        protected static void Near(double expected, double actual) { Assert.InRange(actual, expected - 1e-5, expected + 1e-5); }

        /// <summary>The colour the texture's first pixel holds: the sample creatives are one colour each.</summary>
        protected static Color ColorOf(Texture texture) { return ((Texture2D)texture).GetPixel(0, 0); }

        protected static Texture MeshTexture(GameObject go) { return go.GetComponent<MeshRenderer>().sharedMaterial.mainTexture; }

        protected static readonly Color Red = new Color(1, 0, 0), Blue = new Color(0, 0, 1), Green = new Color(0, 1, 0), House = new Color(1, 1, 0);

        /// <summary>Everything the stats overlay drew as text in the last frame.</summary>
        protected static string StatsText()
        {
            var text = "";
            foreach (var d in GUI.drawn)
                if (d.text != null) text += d.text + "\n";
            return text;
        }

        /// <summary>
        /// Each entry is the log type followed by the message, as in "Error: text", which the tests
        /// search with Contains.
        /// </summary>
        private void OnLog(string condition, string stackTrace, LogType type) { Logs.Add(type + ": " + condition); }
    }
}
