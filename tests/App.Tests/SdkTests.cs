using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Firebase.Functions;
using I2.Loc;
using Peldevio.Persistence;
using Peldevio.Remoting.Authentication;
using Peldevio.Remoting.Storage;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using Xunit;

// The app's own classes over the outside SDKs they were written against.
[Collection("Engine")]
public class SdkTests
{
	public class Song
	{
		public string title;
		public int bpm;
		public List<string> chords;
		public Dictionary<string, float> weights;
	}

	[Fact]
	public void JsonParseFillsFieldsListsAndMapsAndSkipsUnknownKeys()
	{
		var song = SimpleJSON.JSON.Parse<Song>(
			"{\"title\":\"Riff\",\"bpm\":96,\"chords\":[\"G\",\"C\"],\"weights\":{\"G\":0.5,\"C\":1.25},\"extra\":true}");
		Assert.Equal("Riff", song.title);
		Assert.Equal(96, song.bpm);
		Assert.Equal(new[] { "G", "C" }, song.chords);
		Assert.Equal(1.25f, song.weights["C"]);
	}

	[Fact]
	public void JsonParseGivesNullForJsonNull()
	{
		Assert.Null(SimpleJSON.JSON.Parse<Song>("{\"title\":null}").title);
	}

	[Fact]
	public void AssetDownloaderReadsStorageTextAndFailsOnMissingObjects()
	{
		var dir = Directory.CreateTempSubdirectory().FullName;
		Directory.CreateDirectory(Path.Combine(dir, "AppResources"));
		File.WriteAllText(Path.Combine(dir, "AppResources", "products.json"), "[1,2]");
		Environment.SetEnvironmentVariable("FIREBASE_STORAGE_PATH", dir);
		try
		{
			var downloader = new FirebaseAssetDownloader();
			Assert.Equal("[1,2]", downloader.DownloadText("AppResources/products.json").Result);
			var missing = downloader.DownloadText("AppResources/none.json");
			Assert.Throws<AggregateException>(() => missing.Wait());
			Assert.True(missing.IsFaulted);
		}
		finally
		{
			Environment.SetEnvironmentVariable("FIREBASE_STORAGE_PATH", null);
		}
	}

	[Fact]
	public void AuthTokenSourceHandsOnTheCloudFunctionsTokenOrItsError()
	{
		var source = new FirebaseAuthTokenSource();
		var done = new ManualResetEventSlim();
		AggregateException error = null;
		source.GenerateAuthToken("u1", t => done.Set(), e => { error = e; done.Set(); });
		Assert.True(Program.Run(() => done.IsSet, 60f));
		Assert.NotNull(error);

		FirebaseFunctions.DefaultInstance.Register("authentication_getToken", data => "no token");
		done.Reset();
		error = null;
		source.GenerateAuthToken("u1", t => done.Set(), e => { error = e; done.Set(); });
		Assert.True(Program.Run(() => done.IsSet, 60f));
		Assert.NotNull(error);

		FirebaseFunctions.DefaultInstance.Register("authentication_getToken",
			data => new Dictionary<object, object> { { "token", "token-for-" + ((Dictionary<string, object>)data)["uid"] } });
		done.Reset();
		string token = null;
		source.GenerateAuthToken("u2", t => { token = t; done.Set(); }, e => done.Set());
		Assert.True(Program.Run(() => done.IsSet, 60f));
		Assert.Equal("token-for-u2", token);
	}

	[Serializable]
	public class Receipt
	{
		public string id;
		public int days;
	}

	[Fact]
	public void SecureValueKeepsItsValueInTheKeychainAcrossInstances()
	{
		var key = "secure-" + Guid.NewGuid();
		Assert.False(new SecureCloudPersistentValue<Receipt>(key).Exists);
		new SecureCloudPersistentValue<Receipt>(key).Value = new Receipt { id = "r", days = 30 };
		var again = new SecureCloudPersistentValue<Receipt>(key);
		Assert.True(again.Exists);
		Assert.Equal(30, again.Value.days);
	}

	[Fact]
	public void LocalizationFromScriptTranslatesKnownTermsAndKeepsTheTextOtherwise()
	{
		Host.Reset();
		var source = new GameObject("Languages").AddComponent<LanguageSource>();
		source.languages.AddRange(new[] { "English", "German" });
		source.terms.Add(new TermData { Term = "Songs", Languages = new[] { "Songs", "Lieder" } });
		source.terms.Add(new TermData { Term = "Tuner", Languages = new[] { "Tuner", "" } });
		LocalizationManager.CurrentLanguage = "German";
		try
		{
			Assert.Equal("Lieder", LocalizationFromScriptUtil.TryGetLocalizationForTerm("Songs", "x"));
			Assert.Equal("Tuner!", LocalizationFromScriptUtil.TryGetLocalizationForTerm("Tuner", "Tuner!"));
			Assert.Equal("Chords", LocalizationFromScriptUtil.TryGetLocalizationForTerm("Chords", "Chords"));
		}
		finally
		{
			LocalizationManager.CurrentLanguage = null;
			Host.Reset();
		}
	}

	static GameObject WithCanvasGroup(string name)
	{
		var go = new GameObject(name);
		go.AddComponent<CanvasGroup>();
		return go;
	}

	// The video player with its overlays and buttons, as the scene wires it.
	static Modules.VideoPlayer.VideoPlayer VideoPlayerScene()
	{
		var root = new GameObject("Video");
		root.SetActive(false);
		var player = root.AddComponent<Modules.VideoPlayer.VideoPlayer>();
		player.mediaPlayer = new GameObject("Media").AddComponent<MediaPlayer>();
		player.displayUGUI = new GameObject("Display").AddComponent<DisplayUGUI>();
		player.controlsOverlay = WithCanvasGroup("Controls");
		player.closeButtonOverlay = WithCanvasGroup("Close");
		player.playButton = new GameObject("Play").AddComponent<UnityEngine.UI.Button>();
		player.pauseButton = new GameObject("Pause").AddComponent<UnityEngine.UI.Button>();
		player.errorOverlay = new GameObject("Error");
		player.errorOverlay.SetActive(false);
		player.errorText = new GameObject("ErrorText").AddComponent<UnityEngine.UI.Text>();
		root.SetActive(true);
		return player;
	}

	[Fact]
	public void VideoPlayerShowsTheErrorOverlayWhenTheVideoCannotBeLoaded()
	{
		Host.Reset();
		var player = VideoPlayerScene();

		player.Open("/no/such/video.mp4");
		Assert.Equal(Modules.VideoPlayer.VideoPlayer.VideoPlayerState.Loading, player.State);
		Host.Frame();
		Host.Frame();
		Assert.Equal(Modules.VideoPlayer.VideoPlayer.VideoPlayerState.Error, player.State);
		Assert.True(player.errorOverlay.activeSelf);
		Assert.StartsWith("Oops, failed to load the video", player.errorText.text);
		Assert.False(player.displayUGUI.enabled);
		Host.Reset();
	}

	[Fact]
	public void VideoPlayerPausedByTheUserStaysPausedAfterASeek()
	{
		Host.Reset();
		var player = VideoPlayerScene();
		player.Open("/videos/lesson.mp4");
		player.mediaPlayer.Events.Invoke(player.mediaPlayer, MediaPlayerEvent.EventType.Started, ErrorCode.None);
		player.OnPlayOrPauseClicked();

		player.mediaPlayer.Events.Invoke(player.mediaPlayer, MediaPlayerEvent.EventType.StartedSeeking, ErrorCode.None);
		player.mediaPlayer.Events.Invoke(player.mediaPlayer, MediaPlayerEvent.EventType.FinishedSeeking, ErrorCode.None);

		Assert.Equal(Modules.VideoPlayer.VideoPlayer.VideoPlayerState.Paused, player.State);
		Assert.True(player.playButton.gameObject.activeSelf);
		Assert.False(player.pauseButton.gameObject.activeSelf);
		Host.Reset();
	}
}
