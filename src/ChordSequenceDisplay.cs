/*
 * Draws a static strip of colored markers, one per chord, across the display's width. The strip is
 * rebuilt whenever the current song changes, first from Awake and then through the subscription
 * that OnDestroy removes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChordSequenceDisplay : PlaybackBehaviour {
  // prefab for each chord display
  [SerializeField] private GameObject chordPrefab;

  // instantiated gameobjects for each chord display
  private List<GameObject> items = new List<GameObject>();

  private void Awake() {
    OnSongChanged(CurrentSong.song);
    CurrentSong.OnSongChanged += OnSongChanged;
  }

  private void OnDestroy() {
    CurrentSong.OnSongChanged -= OnSongChanged;
  }

  protected override void Start() {
    base.Start();
  }

  protected override void Update() {
    base.Update();
  }

  protected override void OnSongPosition(float position) {
    base.OnSongPosition(position);
  }

  protected void OnSongChanged(Song song) {
    float width = gameObject.GetComponent<RectTransform>().rect.width;
    // Each row gets an equal share of the width: 4 rows in a 400-wide rect gives 100 per row.
    float normalWidth = width / song.songRows.Count;

    foreach (GameObject item in items) {
      // Old markers are destroyed at once, so none from the previous song remain alongside the new
      // ones.
      DestroyImmediate(item);
    }
    items.Clear();

    for (int i = 0; i < song.songRows.Count; ++i) {
      SongRow row = song.songRows[i];

      for (int j = 0; j < row.chords.Count; ++j) {
        Chord chord = row.chords[j];
        GameObject chordObject = Instantiate(chordPrefab);
        chordObject.transform.SetParent(gameObject.transform, false);
        chordObject.GetComponent<Image>().color = ChordMediaManager.GetColorForChord(
          ChordService.StandardizedChord(chord.id));
        // The x offset is chord.start times the row share, and each marker is half a row share
        // wide and 10 tall.
        chordObject.GetComponent<RectTransform>().localPosition = new Vector2(chord.start * normalWidth, 0.0f);
        chordObject.GetComponent<RectTransform>().sizeDelta = new Vector2(0.5f * normalWidth, 10.0f);
        items.Add(chordObject);
      }
    }
  }
}
