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
    internal static bool RunUntil(Func<bool> done, double seconds = 10)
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
    public void MicrophoneInputLeftBeforePlaybackBeganStopsRecording()
    {
        Host.Reset();
        var mic = new GameObject("Microphone").AddComponent<MicrophoneInput>();
        mic.onSampleRateChanged = new UnityEventWithInt();
        mic.onMicrophoneInputEnded = new UnityEvent();
        Host.Frame();
        Assert.NotNull(mic.GetComponent<AudioSource>().clip);

        mic.enabled = false;
        Host.RunUntil(() => false, 0.5f);
        Assert.Equal(0, Microphone.GetPosition(mic.device));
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
        var fallback = new Texture2D(1, 1);
        Set(updater, "defaultTexture", fallback);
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

            // Asked for with the default kept, and then again with updating, the cached image follows each wish.
            updater.DownloadImage("http://127.0.0.1:9/gone", file, DynamicTextureUpdater.WaitingBehaviour.forceDontUpdate);
            Assert.Same(fallback, image.sprite.texture);
            updater.DownloadImage("http://127.0.0.1:9/gone", file, DynamicTextureUpdater.WaitingBehaviour.forceUpdate);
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

    // Sets a serialized field, as the scene would.
    static void Set(object target, string field, object value)
    {
        for (var type = target.GetType(); ; type = type.BaseType)
        {
            var info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (info != null) { info.SetValue(target, value); return; }
        }
    }

    static GameObject UI(string name, Transform parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    // The white pixels a chord sprite has, cropped, top row first: the label the chord media drew.
    static string[] Label(Sprite sprite)
    {
        Texture2D t = sprite.texture;
        Color[] p = t.GetPixels();
        var cells = Enumerable.Range(0, p.Length).Where(i => p[i] == Color.white).Select(i => (x: i % t.width, y: i / t.width)).ToList();
        int x0 = cells.Min(c => c.x), x1 = cells.Max(c => c.x), y0 = cells.Min(c => c.y), y1 = cells.Max(c => c.y);
        return Enumerable.Range(y0, y1 - y0 + 1).Reverse()
            .Select(y => new string(Enumerable.Range(x0, x1 - x0 + 1).Select(x => p[y * t.width + x] == Color.white ? '#' : '.').ToArray())).ToArray();
    }

    // The launch scene's managers with the default skin, and the chord media set to the shipped art, as the scene sets them.
    internal static void ChordMediaScene()
    {
        // The bundles an earlier test's torn-down scene was loading stay listed as loading: a fresh start has none.
        ((System.Collections.IDictionary)typeof(AssetBundleManager).GetField("nameToReference", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        var managers = new GameObject("Managers");
        UI("AppSettings", managers.transform).AddComponent<AppSettings>().defaultSkin = "default";
        var skinObject = UI("SkinManager", managers.transform);
        skinObject.SetActive(false);
        skinObject.AddComponent<SkinManager>().availableSkins = new[] { new SkinManager.Skin { name = "default", bundleName = "skindefault" } };
        var media = new GameObject("ChordMediaManager").AddComponent<ChordMediaManager>();
        media.chordSymbolSprites = Resources.LoadAll<Sprite>("ChordSymbols");
        media.chordMapSprites = Resources.LoadAll<Sprite>("ChordMaps");
        media.chordBackgroundImageNames = Enumerable.Repeat("chordbackground", 12).ToArray();
        var skin = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "AssetBundles", "skindefault"));
        media.labelFont = media.smallLabelFont = media.detailFont = skin.LoadAsset<Font>("chordlabel.fnt");
        media.labelTexture = media.smallLabelTexture = media.detailTexture = skin.LoadAsset<Texture2D>("chordlabel.png");
        media.detailYOffset = -6;
        skinObject.SetActive(true);
    }

    [Fact]
    public void SongRowShowsItsLyricsAndChordNamesAndTheTransposedChords()
    {
        Host.Reset();
        ChordService.chordLevel = ChordLevel.Hard;
        new GameObject("AudioRouting").AddComponent<AudioRouting>().OnRoutingChanged = new AudioRouting.UnityEventWithRouting();
        new GameObject("Main Camera").AddComponent<FourChordsAudioSession>();
        ChordMediaScene();
        bool skinned = false;
        SkinManager.Instance.onSkinWasChanged += () => skinned = true;

        // The bar prefab: a row of chord images over the lyrics.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var chord = UI("Chord", prefabs.transform).AddComponent<PlayerChord>();
        chord.chordImage = UI("Image", chord.transform).AddComponent<UnityEngine.UI.Image>();
        chord.chordTransform = chord.chordImage.rectTransform;
        chord.rippleImage = UI("Ripple", chord.transform).AddComponent<UnityEngine.UI.Image>();
        chord.rippleTransform = chord.rippleImage.rectTransform;
        var bar = UI("Bar", prefabs.transform);
        var chords = UI("Chords", bar.transform).AddComponent<PlayerChords>();
        Set(chords, "chordPrefab", chord);
        var lyrics = UI("Lyrics", bar.transform).AddComponent<PlayerLyrics>();
        Set(lyrics, "normalText", UI("Normal", lyrics.transform).AddComponent<TMPro.TextMeshProUGUI>());
        Set(lyrics, "progressText", UI("Progress", lyrics.transform).AddComponent<TMPro.TextMeshProUGUI>());
        Set(lyrics, "mask", UI("Mask", lyrics.transform).GetComponent<RectTransform>());
        var swiper = UI("Swiper", prefabs.transform);
        swiper.AddComponent<CanvasRenderer>();

        var player = UI("Bars");
        player.AddComponent<PlaybackAnimator>();
        var bars = player.AddComponent<BarPlayback>();
        Set(bars, "barPrefab", bar);
        Set(bars, "swiperPrefab", swiper);
        foreach (var place in new[] { "container", "spawnLocation", "nextLocation", "currentLocation", "despawnLocation" })
            Set(bars, place, UI(place, player.transform).GetComponent<RectTransform>());
        var controller = player.AddComponent<PlaybackController>();
        Assert.True(RunUntil(() => skinned));

        var song = new Song();
        song.Assign(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "AssetBundles", "starter", "starter-1.xml")));
        controller.Song = song;
        bars.Song = song;
        Transform row = player.transform.Find("container/Bar 0");
        Assert.Contains("strum", row.GetComponentInChildren<PlayerLyrics>().Text);
        Assert.Equal(new[] { ".##", "#..", "#..", "#..", ".##" }, Label(row.GetComponentInChildren<PlayerChords>().Chords[0].chordImage.sprite));

        controller.TransposeUp();
        row = player.transform.Find("container/Bar 0");
        Assert.Equal(new[] { ".##", "#..", "#.#", "#.#", ".##" }, Label(row.GetComponentInChildren<PlayerChords>().Chords[0].chordImage.sprite));

        // Leaving the scene takes the bars' watch on the lyrics setting with them.
        UnityEngine.Object.Destroy(player);
        Host.Frame();
        PlayerProfile.SetBool(PlayerProfile.LYRICS_ENABLED, false);
        Assert.DoesNotContain(PlayerProfile.nameToUpdateEvent[PlayerProfile.LYRICS_ENABLED]?.GetInvocationList() ?? new Delegate[0], d => d.Target == (object)bars);
    }

    [Fact]
    public void TutorialsLessonListOpensOnTheChordLessons()
    {
        Host.Reset();
        // The chord media's map of tutorial videos is static: empty, as at a fresh start, until the scene wakes.
        ((Dictionary<string, string>)typeof(ChordMediaManager).GetField("chordToTutorialVideoUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        ChordMediaScene();
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var row = UI("Row", prefabs.transform);
        row.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 100);
        var element = row.AddComponent<ListElement>();
        element.rectTransform = row.GetComponent<RectTransform>();
        element.title = UI("Title", row.transform).AddComponent<UnityEngine.UI.Text>();
        element.description = UI("Description", row.transform).AddComponent<UnityEngine.UI.Text>();
        element.assessmentStars = row.AddComponent<AssessmentStars>();
        element.assessmentStars.m_starImages = new List<UnityEngine.UI.Image>();
        var tutorials = UI("Tutorials").AddComponent<TutorialsController>();
        tutorials.categoryScrollList = UI("Categories", tutorials.transform).AddComponent<DynamicScrollList>();
        tutorials.lessonScrollList = UI("Lessons", tutorials.transform).AddComponent<DynamicScrollList>();
        tutorials.categoryScrollList.GetComponent<RectTransform>().sizeDelta = tutorials.lessonScrollList.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 400);
        tutorials.categoryPrefab = tutorials.lessonPrefab = row;
        tutorials.inAppBrowser = tutorials.gameObject.AddComponent<InAppBrowser>();

        Host.Frame();
        Host.Frame();

        Assert.Equal(new[] { "Learn A chord", "Learn D chord" }, tutorials.lessonScrollList.content.GetComponentsInChildren<ListElement>().Take(2).Select(e => e.title.text));
    }

    [Fact]
    public void ChordStillsComeByLevelOrAsTheFullChordAndMapsByName()
    {
        Host.Reset();
        ChordMediaScene();
        bool skinned = false;
        SkinManager.Instance.onSkinWasChanged += () => skinned = true;
        var stills = new List<string>();

        ChordMediaManager.ChordStillForChord("Am", ChordLevel.Easy, s => stills.Add(s.name));
        ChordMediaManager.ChordStillForChord("Am", ChordLevel.Medium, s => stills.Add(s.name));
        ChordMediaManager.ChordStillForChord("Asus2", ChordLevel.Medium, s => stills.Add(s.name));

        Assert.True(RunUntil(() => stills.Count == 3 && skinned));
        Assert.Equal(new[] { "a_easy", "am_half", "asus2_full" }, stills.OrderBy(n => n));
        Assert.Equal("chordmap_Am", ChordMediaManager.ChordMapForChord("Am").name);
    }

    [Fact]
    public void ChosenFretboardShowsItsBackgroundAndTunerHeadstock()
    {
        Host.Reset();
        PlayerPrefs.SetInt("selected_fretboard_number", 5);
        var manager = new GameObject("Fretboards").AddComponent<FretboardCustomizationManager>();
        manager.fretBoards = Enumerable.Range(0, 6).Select(t => new CustomFretboard { playerTierToUnlock = t, fretboardBackground = "fretboard_tier" + t, tunerHeadstock = "headstock_tier" + t }).ToArray();
        manager.onBackgroundChanged = new UnityEventWithSprite();
        manager.onLabelColorChanged = new UnityEventWithColor();
        Sprite background = null;
        manager.onBackgroundChanged.AddListener(s => background = s);
        manager.tunerHeadstockImage = new GameObject("Headstock").AddComponent<UnityEngine.UI.Image>();
        manager.tunerPegs = manager.tunerHandles = new UnityEngine.UI.Image[0];
        manager.tunerOnGuides = manager.tunerOffGuides = new UnityEngine.UI.Text[0];
        manager.tunerHandleTexts = new ToggleHighlightText[0];

        Host.Frame();

        Assert.Equal("fretboard_tier5", background.texture.name);
        Assert.Equal("headstock_tier5", manager.tunerHeadstockImage.sprite.texture.name);
    }

    public class MonoBehaviourHost : MonoBehaviour { }

    [Fact]
    public void MenuMusicFadedBackInDuringAFadeOutKeepsPlaying()
    {
        Host.Reset();
        var music = new GameObject("MenuMusic").AddComponent<MenuMusicManager>();
        music.menuMusicSource = music.gameObject.AddComponent<AudioSource>();
        music.menuMusicSource.clip = AudioClip.Create("menu", 10 * 44100, 1, 44100, false);
        music.menuMusicSource.loop = true;
        music.FadeInMenuMusic();
        Host.RunUntil(() => false, 1f);

        music.FadeOutMenuMusic();
        Host.RunUntil(() => false, 0.5f);
        music.FadeInMenuMusic();
        Host.RunUntil(() => false, 2f);
        Assert.True(music.menuMusicSource.isPlaying);
        Assert.Equal(music.menuMusicVolume, music.menuMusicSource.volume);
    }
}
