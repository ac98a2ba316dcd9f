/*
 * Loads a MusicXML song by name and caches a copy under persistentDataPath on first use. It then
 * builds a free Playground Song from the XML and passes it to the scene's FCAudioSession. An
 * inspector flag runs this once for testing.
 */
using System.IO;
using UnityEngine;

public class CustomSongSessionController : MonoBehaviour {
	public bool test;
	public string fileName;
	/// <summary>
	/// Clears the test flag after one run, so ticking it in the inspector loads fileName once.
	/// </summary>
	void Update (){
		if (test){
			Test();
			test=false;
		}
	}
	public void FormatCustomSong(string urlToXml){
		// For urlToXml "song" this gives persistentDataPath/Cachedsong.xml; once that file exists,
		// later calls read it and skip the bundle download.
		string localUrl = Path.Combine(Application.persistentDataPath, "Cached" + urlToXml + ".xml");
		if (!File.Exists(localUrl)){
			string url = FileUtils.GetBundlePathForLoadFromFile(Path.Combine("MusicXMLFiles", urlToXml + ".xml"));
			using( WWW www= new WWW(url)){
                while(!www.isDone) {}
				File.WriteAllLines(localUrl, new string[] { www.text });
			}
		}
		var xmlText = File.ReadAllText(localUrl);

		Song song = new Song();
		song.originalCategory = "Playground";
		song.Assign(xmlText);
		song.isFree = true;
		CurrentSong.song = song;
		CurrentSong.isPreview = false;
		// chordLevel is set on the shared CurrentSong before createSong receives it.
		CurrentSong.song.chordLevel = ChordLevel.Advanced;
		AudioSession.createSong(CurrentSong.song, true);
	}

	private FCAudioSession audioSession;

	/// <summary>
	/// Finds the FCAudioSession on first access and caches it; the value stays null if the scene
	/// has none.
	/// </summary>
	private FCAudioSession AudioSession
	{
		get
		{
			if(audioSession == null)
			{
				audioSession = FindObjectOfType<FCAudioSession>();
			}

			return audioSession;
		}
	}

	// testing function
	public void Test()
	{
		FormatCustomSong (fileName);
		Debug.Log (CurrentSong.song.artist);
	}
}
