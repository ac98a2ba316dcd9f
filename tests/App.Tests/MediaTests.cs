using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Xunit;

[Collection("Engine")]
public class MediaTests
{
    // Runs frames until done, giving real time to requests in flight.
    static bool RunUntil(Func<bool> done, double seconds = 10)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            Host.Frame();
            System.Threading.Thread.Sleep(1);
        }
        return done();
    }

    // A one-request server on this machine; answers with the given status and body.
    sealed class LocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public string Method, Body, Path;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public LocalServer(int status, string answer) : this(status, Encoding.UTF8.GetBytes(answer), null) { }

        public LocalServer(int status, byte[] answer, string contentEncoding)
        {
            Url = Loopback.FreeUrl();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                HttpListenerContext context = await listener.GetContextAsync();
                Method = context.Request.HttpMethod;
                Path = context.Request.Url.AbsolutePath;
                foreach (string key in context.Request.Headers.AllKeys) Headers[key] = context.Request.Headers[key];
                Body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.StatusCode = status;
                if (contentEncoding != null) context.Response.AddHeader("Content-Encoding", contentEncoding);
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            });
        }

        public void Dispose() => listener.Close();
    }

    [Fact]
    public void MicrophoneInputHandsOnEachNewStretchOfTheRecording()
    {
        Host.Reset();
        var mic = new GameObject("Microphone").AddComponent<MicrophoneInput>();
        mic.onMicrophoneProcessInput = new MicrophoneInput.ProcessEvent();
        mic.onSampleRateChanged = new UnityEventWithInt();
        mic.onMicrophoneInputBegan = new UnityEvent();
        mic.onMicrophoneInputEnded = new UnityEvent();
        int frames = 0, began = 0, ended = 0;
        var channels = new HashSet<int>();
        bool silent = true;
        mic.onMicrophoneProcessInput.AddListener((data, ch, n) => { frames += n; channels.Add(ch); silent &= data.All(s => s == 0f); });
        mic.onMicrophoneInputBegan.AddListener(() => began++);
        mic.onMicrophoneInputEnded.AddListener(() => ended++);

        Host.RunUntil(() => false, 2f);

        Assert.Equal(1, began);
        Assert.Equal(new[] { 1 }, channels.ToArray());
        Assert.True(silent);
        // Two seconds of a looping one-second clip, less the few frames spent starting up.
        Assert.InRange(frames, 2 * 44100 - 5 * 44100 / 60, 2 * 44100);

        mic.enabled = false;
        Assert.Equal(1, ended);
    }

    [Fact]
    public void TextureScalerStretchesTheTextureTheRightWayUp()
    {
        var texture = new Texture2D(2, 2);
        texture.SetPixels(new[] { Color.red, Color.green, Color.blue, Color.white });

        Texture2D scaled = TextureScaler.scaled(texture, 4, 4, FilterMode.Point);

        Color[] pixels = scaled.GetPixels();
        Assert.Equal(16, pixels.Length);
        Assert.Equal(Color.red, pixels[1 * 4 + 1]);
        Assert.Equal(Color.green, pixels[0 * 4 + 3]);
        Assert.Equal(Color.blue, pixels[3 * 4 + 0]);
        Assert.Equal(Color.white, pixels[2 * 4 + 2]);
    }

    [Fact]
    public void PrincipalBiasAverageSkipsGreyPixelsOfALoadedImage()
    {
        var drawn = new Texture2D(2, 2);
        var grey = new Color(0.2f, 0.2f, 0.2f);
        drawn.SetPixels(new[] { Color.red, grey, grey, new Color(0.6f, 0f, 0f) });
        var loaded = new Texture2D(2, 2);
        Assert.True(loaded.LoadImage(drawn.EncodeToPNG()));

        Color bias = Texture2DUtils.GetAverageColorWithPrincipalBias(loaded);
        Color plain = Texture2DUtils.GetAverageColor(loaded);

        Assert.Equal(0.8f, bias.r, 2);
        Assert.Equal(0f, bias.g, 2);
        Assert.Equal(0.5f, plain.r, 2);
        Assert.Equal(0.1f, plain.g, 2);
    }

    [Fact]
    public void BackendRequestPutPostsTheBodyWithAMethodOverride()
    {
        Host.Reset();
        using var server = new LocalServer(200, "{\"ok\":true}");
        WWW answer = null;

        BackendRequest.Instance().PUT(server.Url + "users/7", null, "{\"name\":\"Ann\"}", www => answer = www);

        Assert.True(RunUntil(() => answer != null));
        Assert.Null(answer.error);
        Assert.Equal("{\"ok\":true}", answer.text);
        Assert.StartsWith("HTTP/1.1 200", answer.responseHeaders["STATUS"]);
        Assert.Equal("POST", server.Method);
        Assert.Equal("PUT", server.Headers["X-HTTP-Method-Override"]);
        Assert.Equal("application/json", server.Headers["Content-Type"]);
        Assert.Equal("{\"name\":\"Ann\"}", server.Body);
    }

    [Fact]
    public void BackendWebRequestPostSendsJsonAndReadsTheAnswer()
    {
        Host.Reset();
        using var server = new LocalServer(201, "created");
        UnityWebRequest answer = null;

        BackendWebRequest.Instance().POST(server.Url + "songplays", new Dictionary<string, string> { { "Authorization", "Bearer t" } }, "[1,2]", r => answer = r);

        Assert.True(RunUntil(() => answer != null));
        Assert.False(answer.isNetworkError || answer.isHttpError);
        Assert.Equal(201, answer.responseCode);
        Assert.Equal("created", answer.downloadHandler.text);
        Assert.Equal("POST", server.Method);
        Assert.Equal("Bearer t", server.Headers["Authorization"]);
        Assert.Equal("[1,2]", server.Body);
    }

    [Fact]
    public void BackendWebRequestReportsAnHttpErrorWithItsBody()
    {
        Host.Reset();
        using var server = new LocalServer(404, "no such user");
        UnityWebRequest answer = null;

        BackendWebRequest.Instance().GET(server.Url + "users/9", null, r => answer = r);

        Assert.True(RunUntil(() => answer != null));
        Assert.True(answer.isHttpError);
        Assert.False(answer.isNetworkError);
        Assert.Equal(404, answer.responseCode);
        Assert.Equal("no such user", answer.downloadHandler.text);
    }

    [Fact]
    public void DownloaderUnpacksAGzippedAnswer()
    {
        Host.Reset();
        var packed = new MemoryStream();
        using (var gzip = new GZipStream(packed, CompressionLevel.Optimal, true))
            gzip.Write(Encoding.UTF8.GetBytes("{\"songs\":[\"Wonderwall\"]}"));
        using var server = new LocalServer(200, packed.ToArray(), "gzip");
        Downloader.Result result = null;
        bool failed = false;
        var seen = new List<float>();

        new GameObject("Downloader").AddComponent<Downloader>().Load(server.Url + "catalog", null, false, r => result = r, () => failed = true, seen.Add);

        Assert.True(RunUntil(() => result != null || failed));
        Assert.Equal("{\"songs\":[\"Wonderwall\"]}", result.text);
        Assert.Equal("GET", server.Method);
        Assert.Equal(0f, seen.First());
        Assert.Equal(1f, seen.Last());
    }

    [Fact]
    public void DownloaderReportsAServerErrorAsAFailure()
    {
        Host.Reset();
        using var server = new LocalServer(500, "down");
        bool succeeded = false, failed = false;

        new GameObject("Downloader").AddComponent<Downloader>().Load(server.Url + "catalog", null, true, r => succeeded = true, () => failed = true);

        Assert.True(RunUntil(() => succeeded || failed));
        Assert.True(failed);
        Assert.Equal("POST", server.Method);
    }

    [Fact]
    public void DynamicTextureUpdaterShowsADownloadedImageAndThenServesItFromTheCache()
    {
        Host.Reset();
        var drawn = new Texture2D(2, 1);
        drawn.SetPixels(new[] { Color.red, Color.blue });
        string file = "media-test-" + Guid.NewGuid().ToString("N") + ".png";
        string cached = Path.Combine(Application.persistentDataPath, "textureCache", file);
        var updater = new GameObject("Banner").AddComponent<DynamicTextureUpdater>();
        var image = new GameObject("Image").AddComponent<UnityEngine.UI.Image>();
        image.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        updater.targetGraphics = new[] { image };
        try
        {
            using (var server = new LocalServer(200, drawn.EncodeToPNG(), null))
            {
                updater.DownloadImage(server.Url + "banners", file);
                Assert.True(RunUntil(() => image.sprite.texture.width == 2));
                Assert.Equal("/banners/" + file, server.Path);
            }
            Assert.Equal(new[] { Color.red, Color.blue }, image.sprite.texture.GetPixels());
            Assert.True(File.Exists(cached));

            image.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            updater.DownloadImage("http://127.0.0.1:9/gone", file);

            Assert.Equal(new[] { Color.red, Color.blue }, image.sprite.texture.GetPixels());
        }
        finally
        {
            File.Delete(cached);
        }
    }

    [Fact]
    public void TutorialVoiceOverAnimatesItsIconWhileTheClipPlays()
    {
        Host.Reset();
        var voice = new GameObject("Voice").AddComponent<TutorialVoiceOver>();
        voice.voiceOverClip = AudioClip.Create("intro", 22050, 1, 44100, false);
        voice.iconToAnimateWhileVoiceOverSpeaks = new GameObject("Speaking").AddComponent<UnityEngine.UI.Image>();
        voice.iconToAnimateWhileVoiceOverSpeaks.gameObject.SetActive(false);
        voice.iconToChange = new GameObject("Icon").AddComponent<UnityEngine.UI.Image>();
        var talking = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        voice.voiceOverAnimationSprites = new[] { talking };
        voice.offSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

        Host.RunUntil(() => voice.iconToAnimateWhileVoiceOverSpeaks.gameObject.activeSelf, 2f);
        Assert.InRange(Time.time, 0.99f, 1.05f);
        Assert.Same(talking, voice.iconToChange.sprite);

        Host.RunUntil(() => !voice.iconToAnimateWhileVoiceOverSpeaks.gameObject.activeSelf, 2f);
        Assert.InRange(Time.time, 1.49f, 1.55f);
        Assert.Same(voice.offSprite, voice.iconToChange.sprite);
    }

    [Fact]
    public void AssetBundleManagerLoadsALocalBundleAndItsAssets()
    {
        Host.Reset();
        string assets = Path.Combine(Path.GetTempPath(), "media-assets-" + Guid.NewGuid().ToString("N"));
        string name = "skin_" + Guid.NewGuid().ToString("N");
        string folder = Path.Combine(assets, "AssetBundles", name, "Sprites");
        Directory.CreateDirectory(folder);
        var drawn = new Texture2D(2, 1);
        drawn.SetPixels(new[] { Color.green, Color.black });
        File.WriteAllBytes(Path.Combine(folder, "Icon.png"), drawn.EncodeToPNG());
        string saved = Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS");
        Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS", assets);
        try
        {
            AssetBundleManager.AssetLoader loader = null;
            Sprite icon = null;
            bool missing = false;

            AssetBundleManager.LoadAssetBundle(name, 1, "", l => loader = l, () => Assert.Fail("bundle not loaded"));
            Assert.True(RunUntil(() => loader != null));
            Assert.Equal(new[] { "sprites/icon.png" }, loader.AssetBundle.GetAllAssetNames());

            loader.LoadAsset<Sprite>("icon", s => icon = s);
            loader.LoadAsset<Sprite>("frame", s => { }, () => missing = true);
            Assert.True(RunUntil(() => icon != null && missing));
            Assert.Equal(new[] { Color.green, Color.black }, icon.texture.GetPixels());
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS", saved);
            Directory.Delete(assets, true);
        }
    }

    [Fact]
    public void CopyFilesToSharedFolderCopiesWhatStreamingAssetsHold()
    {
        Host.Reset();
        string assets = Path.Combine(Path.GetTempPath(), "media-assets-" + Guid.NewGuid().ToString("N"));
        string folder = "media-test-" + Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(Path.Combine(assets, folder));
        File.WriteAllText(Path.Combine(assets, folder, "chords.json"), "{\"C\":[0,3,2,0,1,0]}");
        string saved = Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS");
        Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS", assets);
        try
        {
            bool complete = false;
            new GameObject("Host").AddComponent<MonoBehaviourHost>().StartCoroutine(
                FileUtils.CopyFilesToSharedFolder(new[] { folder + "/chords.json", folder + "/missing.json" }, () => complete = true));

            Assert.True(RunUntil(() => complete));
            string copied = Path.Combine(Application.persistentDataPath, folder);
            Assert.Equal("{\"C\":[0,3,2,0,1,0]}", File.ReadAllText(Path.Combine(copied, "chords.json")));
            Assert.False(File.Exists(Path.Combine(copied, "missing.json")));
            Directory.Delete(copied, true);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS", saved);
            Directory.Delete(assets, true);
        }
    }

    public class MonoBehaviourHost : MonoBehaviour { }
}
