// Stand-in for the Evmevo native core library and the ad service behind it. In-process and plain:
// one instance per channel name; creatives are served from the "ads" folder of the media folder
// that the setting MediaFolder names (an image is a binary PPM file, a video is a folder of PPM
// frames with an optional 16-bit PCM WAV sound track), image or video as the channel's permission
// bits allow, one creative kept for static content and rotated otherwise. The limits come from
// config.json in the media folder. A test's own call (SetEnabled) switches the core off and on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace evmevo
{
    public static class EvmevoNative
    {
        public const int EventNone = 0, EventPlaybackInit = 1, EventImpression = 2, EventEmpty = 3, EventComplete = 4, EventMaximize = 5;

        /// <summary>The setting that names the media folder: config.json, the ads folder and clips.</summary>
        public static string MediaFolder = Environment.GetEnvironmentVariable("EVMEVO_MEDIA") ?? "media";

        public static bool IsReady { get; private set; }
        public static bool IsEnabled { get; private set; }

        private class Config
        {
            public float maxAngle = 60, minVisibility = 0.01f, minViewability = 0.5f;
            public float impressionSeconds = 1, imageSeconds = 5, videoFps = 10;
            /// <summary>How long the service takes to answer a new channel.</summary>
            public float firstServeSeconds = 0;
        }

        private class Media
        {
            public string Path;
            public int MediaClass, Width, Height;
            public List<byte[]> Frames = new List<byte[]>();
            public short[] Sound;
            public int SoundRate, SoundChannels;
        }

        private class Instance
        {
            public string Tags;
            public int Permissions, SampleRate, ForcedWidth, ForcedHeight;
            public bool Visible;
            public double Angle = 180, Visibility, Viewability;
            public Media Playing;
            public bool FromLogic, Impressed;
            public int Token, Rotation, Frame, FrameSerial;
            public float Time, Seen, Retry;
            public long AudioCursor;
            public readonly Queue<int> Events = new Queue<int>();
        }

        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        private static readonly Dictionary<int, Instance> instances = new Dictionary<int, Instance>();
        private static readonly Dictionary<string, int> names = new Dictionary<string, int>();
        private static readonly Dictionary<string, Media> loaded = new Dictionary<string, Media>();
        private static readonly Queue<string> configErrors = new Queue<string>();
        private static List<string> catalog = new List<string>();
        private static Config config, limits = new Config();
        private static string configError;
        private static int nextId, nextToken, auditSamples;

        /// <summary>Starts the core: reads the configuration and the list of creatives.</summary>
        public static void Initialize()
        {
            instances.Clear();
            names.Clear();
            loaded.Clear();
            configErrors.Clear();
            try
            {
                config = JsonSerializer.Deserialize<Config>(File.ReadAllText(Path.Combine(MediaFolder, "config.json")), options);
                configError = null;
            }
            catch (Exception e)
            {
                config = null;
                configError = "Configuration error: " + e.Message;
                configErrors.Enqueue(configError);
            }
            limits = config ?? new Config();
            var ads = Path.Combine(MediaFolder, "ads");
            catalog = Directory.Exists(ads) ? Directory.GetFileSystemEntries(ads).OrderBy(p => p, StringComparer.Ordinal).ToList() : new List<string>();
            IsEnabled = true;
            IsReady = true;
        }

        /// <summary>A test's own call: switches the core off and on.</summary>
        public static void SetEnabled(bool enabled) { IsEnabled = enabled; }

        /// <summary>The next configuration error not yet reported, or null.</summary>
        public static string PollConfigError() { return configErrors.Count > 0 ? configErrors.Dequeue() : null; }

        public static float ConfigGetMaxAngle() { return limits.maxAngle; }
        public static float ConfigGetMinVisibility() { return limits.minVisibility; }
        public static float ConfigGetMinViewability() { return limits.minViewability; }

        public static int TextureCreateInstance(string channelName, string channelTags, int permissions, float scaleX, float scaleY,
            bool shrinkToFit, int sampleRate, int forcedWidth, int forcedHeight)
        {
            if (configError != null) configErrors.Enqueue(configError);
            int id;
            if (names.TryGetValue(channelName, out id)) return id;
            id = ++nextId;
            names[channelName] = id;
            instances[id] = new Instance { Retry = limits.firstServeSeconds, Tags = channelTags, Permissions = permissions, SampleRate = sampleRate, ForcedWidth = forcedWidth, ForcedHeight = forcedHeight };
            return id;
        }

        public static void TextureDestroyInstance(int id)
        {
            instances.Remove(id);
            foreach (var pair in names.Where(p => p.Value == id).ToList()) names.Remove(pair.Key);
        }

        public static void TextureSetVisibility(int id, bool visible) { Instance i; if (instances.TryGetValue(id, out i)) i.Visible = visible; }

        public static void TextureSetVisibilityStats(int id, double angle, double visibility, double viewability)
        {
            Instance i;
            if (!instances.TryGetValue(id, out i)) return;
            i.Angle = angle;
            i.Visibility = visibility;
            i.Viewability = viewability;
        }

        /// <summary>Runs the ad logic of every instance for the time that has passed.</summary>
        public static void Update(float deltaTime)
        {
            if (!IsEnabled) return;
            foreach (var i in instances.Values)
            {
                if (i.Playing == null)
                {
                    i.Retry -= deltaTime;
                    if (config != null && i.Retry <= 0) Serve(i);
                    continue;
                }
                i.Time += deltaTime;
                var frame = Math.Min((int)(i.Time * limits.videoFps), i.Playing.Frames.Count - 1);
                if (frame != i.Frame) { i.Frame = frame; i.FrameSerial++; }
                var passes = i.Visible && i.Angle <= limits.maxAngle && i.Visibility >= limits.minVisibility && i.Viewability >= limits.minViewability;
                i.Seen = passes ? i.Seen + deltaTime : 0;
                if (i.FromLogic && !i.Impressed && i.Seen >= limits.impressionSeconds)
                {
                    i.Impressed = true;
                    i.Events.Enqueue(EventImpression);
                }
                if (i.Time < Duration(i.Playing)) continue;
                i.Events.Enqueue(EventComplete);
                if (config != null) Serve(i);
                else Play(i, i.Playing, i.FromLogic);
            }
        }

        public static int TexturePollEvent(int id)
        {
            Instance i;
            return instances.TryGetValue(id, out i) && i.Events.Count > 0 ? i.Events.Dequeue() : EventNone;
        }

        public static bool TextureGetMedia(int id, out int mediaClass, out int width, out int height, out bool fromLogic, out int playbackToken, out string path)
        {
            Instance i;
            var playing = instances.TryGetValue(id, out i) && i.Playing != null;
            width = height = 0;
            if (playing) OutputSize(i, out width, out height);
            mediaClass = playing ? i.Playing.MediaClass : -1;
            fromLogic = playing && i.FromLogic;
            playbackToken = playing ? i.Token : 0;
            path = playing ? i.Playing.Path : null;
            return playing;
        }

        /// <summary>RGBA bytes of the current frame, rows from the top; null when it has not changed since lastSerial.</summary>
        public static byte[] TextureGetFrame(int id, ref int lastSerial)
        {
            Instance i;
            if (!instances.TryGetValue(id, out i) || i.Playing == null || i.FrameSerial == lastSerial) return null;
            lastSerial = i.FrameSerial;
            var m = i.Playing;
            var pixels = m.Frames[i.Frame];
            int w, h;
            OutputSize(i, out w, out h);
            if (w == m.Width && h == m.Height) return pixels;
            var resized = new byte[w * h * 4];
            for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++)
                    Array.Copy(pixels, ((y * m.Height / h) * m.Width + x * m.Width / w) * 4, resized, (y * w + x) * 4, 4);
            return resized;
        }

        public static float TextureGetPlaybackFullness(int id)
        {
            Instance i;
            return instances.TryGetValue(id, out i) && i.Playing != null ? Math.Min(1f, i.Time / Duration(i.Playing)) : 0f;
        }

        public static float TextureGetImpressionFullness(int id)
        {
            Instance i;
            if (!instances.TryGetValue(id, out i) || !i.FromLogic) return 0f;
            return i.Impressed ? 1f : Math.Min(1f, i.Seen / limits.impressionSeconds);
        }

        /// <summary>Asks the service again: the next creative starts now.</summary>
        public static void TextureResync(int id) { Instance i; if (instances.TryGetValue(id, out i) && config != null) Serve(i); }

        public static void TextureResetTags(int id, string tags)
        {
            Instance i;
            if (!instances.TryGetValue(id, out i)) return;
            i.Tags = tags;
            if (config != null) Serve(i);
        }

        /// <summary>The user acted on the ad: an interactive creative opens in full.</summary>
        public static void TextureInteract(int id, string objectName, float x, float y, int button)
        {
            Instance i;
            if (instances.TryGetValue(id, out i) && (i.Permissions & 16) != 0 && i.Playing != null) i.Events.Enqueue(EventMaximize);
        }

        /// <summary>Plays a clip of the game's own, an image file or a video folder, not from the ad logic.</summary>
        public static void TexturePlayClip(int id, string clipPath)
        {
            Instance i;
            var path = Path.Combine(MediaFolder, clipPath);
            if (instances.TryGetValue(id, out i) && (File.Exists(path) || Directory.Exists(path))) Play(i, Load(path), false);
        }

        /// <summary>Mixes the playing media's sound into an interleaved buffer at the instance's sample rate.</summary>
        public static void TextureFillAudio(int id, float[] data, int channels)
        {
            Instance i;
            if (!IsEnabled || !instances.TryGetValue(id, out i) || i.SampleRate == 0 || i.Playing == null || i.Playing.Sound == null) return;
            var m = i.Playing;
            var frames = data.Length / channels;
            for (var f = 0; f < frames; f++)
            {
                var source = (i.AudioCursor + f) * m.SoundRate / i.SampleRate;
                if (source * m.SoundChannels >= m.Sound.Length) break;
                for (var c = 0; c < channels; c++)
                    data[f * channels + c] += m.Sound[source * m.SoundChannels + c % m.SoundChannels] / 32768f;
            }
            i.AudioCursor += frames;
        }

        /// <summary>A sample of what the screen shows of a playback, for the service's audit.</summary>
        public static void TextureAuditColor(int playbackToken, float screenX, float screenY, float u, float v) { auditSamples++; }

        /// <summary>The media's size, or the size the channel forces.</summary>
        private static void OutputSize(Instance i, out int width, out int height)
        {
            width = i.ForcedWidth > 0 ? i.ForcedWidth : i.Playing.Width;
            height = i.ForcedHeight > 0 ? i.ForcedHeight : i.Playing.Height;
        }

        private static void Serve(Instance i)
        {
            var tags = (i.Tags ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToList();
            var fits = catalog.Where(p => (Directory.Exists(p) ? (i.Permissions & 4) != 0 : (i.Permissions & 2) != 0)
                && (tags.Count == 0 || tags.Any(t => Path.GetFileName(p).IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0))).ToList();
            if (fits.Count == 0)
            {
                i.Playing = null;
                i.Retry = limits.imageSeconds;
                i.Events.Enqueue(EventEmpty);
                return;
            }
            var staticContent = (i.Permissions & 32) != 0;
            Play(i, Load(fits[staticContent ? 0 : i.Rotation++ % fits.Count]), true);
        }

        private static void Play(Instance i, Media media, bool fromLogic)
        {
            i.Playing = media;
            i.FromLogic = fromLogic;
            i.Token = ++nextToken;
            i.Time = i.Seen = 0;
            i.Impressed = false;
            i.Frame = 0;
            i.FrameSerial++;
            i.AudioCursor = 0;
            i.Events.Enqueue(EventPlaybackInit);
        }

        private static float Duration(Media m) { return m.MediaClass == 1 ? m.Frames.Count / limits.videoFps : limits.imageSeconds; }

        private static Media Load(string path)
        {
            Media m;
            if (loaded.TryGetValue(path, out m)) return m;
            m = new Media { Path = path, MediaClass = Directory.Exists(path) ? 1 : 0 };
            var frames = m.MediaClass == 1 ? Directory.GetFiles(path, "*.ppm").OrderBy(p => p, StringComparer.Ordinal).ToArray() : new[] { path };
            foreach (var f in frames) m.Frames.Add(ReadPpm(f, out m.Width, out m.Height));
            var wav = m.MediaClass == 1 ? Directory.GetFiles(path, "*.wav").FirstOrDefault() : null;
            if (wav != null) m.Sound = ReadWav(wav, out m.SoundRate, out m.SoundChannels);
            return loaded[path] = m;
        }

        /// <summary>A binary PPM (P6, 8 bits a channel) as RGBA bytes, rows from the top.</summary>
        private static byte[] ReadPpm(string file, out int width, out int height)
        {
            var data = File.ReadAllBytes(file);
            var pos = 0;
            Func<string> token = () =>
            {
                while (char.IsWhiteSpace((char)data[pos]) || data[pos] == '#')
                    if (data[pos] == '#') while (data[pos] != '\n') pos++; else pos++;
                var start = pos;
                while (!char.IsWhiteSpace((char)data[pos])) pos++;
                return Encoding.ASCII.GetString(data, start, pos - start);
            };
            if (token() != "P6") throw new InvalidDataException(file + " is not a binary PPM image");
            width = int.Parse(token());
            height = int.Parse(token());
            token();
            pos++;
            var rgba = new byte[width * height * 4];
            for (var p = 0; p < width * height; p++)
            {
                Array.Copy(data, pos + p * 3, rgba, p * 4, 3);
                rgba[p * 4 + 3] = 255;
            }
            return rgba;
        }

        /// <summary>The samples of a 16-bit PCM WAV file, interleaved.</summary>
        private static short[] ReadWav(string file, out int rate, out int channels)
        {
            var data = File.ReadAllBytes(file);
            short[] samples = new short[0];
            rate = 0;
            channels = 1;
            for (var pos = 12; pos + 8 <= data.Length;)
            {
                var id = Encoding.ASCII.GetString(data, pos, 4);
                var size = BitConverter.ToInt32(data, pos + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(data, pos + 10);
                    rate = BitConverter.ToInt32(data, pos + 12);
                }
                else if (id == "data")
                {
                    samples = new short[size / 2];
                    Buffer.BlockCopy(data, pos + 8, samples, 0, size / 2 * 2);
                }
                pos += 8 + size + (size & 1);
            }
            return samples;
        }
    }
}
