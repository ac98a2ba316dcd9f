/*
 * On start, limits the song list to the chords the lesson manager reports as available.
 */
using UnityEngine;
using UnityEngine.UI;

public class MelnovelSongList : MonoBehaviour {
	
	public MelnovelLessonManager lessonManager;
	public SongListController songListController;

	// Use this for initialization
	void Start () {
		songListController.SetIncludedChords (lessonManager.AvailableChords);		
	}
}
