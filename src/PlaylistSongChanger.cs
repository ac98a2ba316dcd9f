/*
 * Counts down to the end of a song played from the playlist and then switches to the playlist's
 * next song. SetTimeLeft, called with the seconds remaining, picks the next song, requests it once
 * from the catalog, shows or hides the widget around the ten-second mark, and starts SwitchSong
 * when fewer than 0.1 s remain and the song has loaded. Two flags link these steps:
 * _nextSongRequested marks a request in progress and _loadReady marks a loaded song, and clearing
 * the first aborts a switch that is still waiting. SwitchSong hands the loaded song to the
 * playback, player and analytics objects, picks the following song and starts playback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlaylistSongChanger : MonoBehaviour
{
    [SerializeField] private PlaybackController playbackController;
    [SerializeField] private SongPlayerController songPlayerController;
    [SerializeField] private PracticeController practiceController;
    [SerializeField] private SongPlayerAnalytics analytics;
    [SerializeField] private SongCatalog m_songCatalog;
    public Text m_timer;
    public Text m_songName;

    public Button m_nextSongButton;

    private Song _nextSong = null;
    private Song _nextPlaybackSong = null;
    private SongListController _listController = null;
    private float _timer= 0;
    private bool _loadReady = false;
    private bool _nextSongRequested = false;

    public bool _active = false;

    public const float TimeToShow = 10.0f;

    public HideableUIWidget _hideableWidget;

    // Use this for initialization
    private void Start()
    {
        _nextSong = null;
        _nextPlaybackSong = null;
        _loadReady = false;
        _nextSongRequested = false;
    }

    private void OnEnable()
    {
        Invoke("CheckHidden", 0.3f);
    }

    private void OnDisable()
    {
        _nextSong = null;
        _nextPlaybackSong = null;
        _loadReady = false;
        _nextSongRequested = false;
    }

    public bool IsEnabled
    {
        set
        {
            _active = value;
            analytics.IsPlaylistSongPlay = value;
        }
        // True only while the changer is enabled and the song list shows the playlist category,
        // with names compared case-insensitively; false when there is no list controller.
        get
        {
            if (_listController == null)
            {
                _listController = FindObjectOfType<SongListController>();
            }

            string myPlaylistCategoryName = m_songCatalog.MyPlaylistCategory.GetName();
            bool isShown = false;
            if (_listController != null)
            {
                isShown = (_listController.Category.GetName().ToLower() == myPlaylistCategoryName.ToLower());
            }

            return _active && isShown;
        }
    }

    public void StartNextSong()
    {
        StartCoroutine(SwitchSong());
    }

    public void SetNextSong(Song song)
    {
        _nextSongRequested = false;
        _loadReady = false;
        _nextSong = song;
        if (_nextSong != null)
        {
            UpdateSongName();
        }
        else
        {
            UpdateSongName("Fault loading song");
        }
    }

    /// <summary>
    /// Uses PlayerProfile's in-memory playlist; returns null when the current song is last or is
    /// not in the playlist.
    /// </summary>
    private Song GetNextSong()
    {
        string currentId = CurrentSong.song.songIdInList;
        string nextId = PlayerProfile.GetNextPlaylistSong(currentId);
        if (nextId != null)
        {
            return m_songCatalog.GetSongById(nextId);
        }
        else
        {
            return null;
        }
    }

    private void PrepareNextSong()
    {
        if (!IsEnabled)
        {
            return;
        }

        Song songToGet = GetNextSong();
        if (songToGet != null)
        {
            m_nextSongButton.interactable = true;
            UpdateSongName(songToGet.title);

            // The success callback stores the loaded song and sets _loadReady; the failure
            // callback clears both flags so that a later SetTimeLeft requests the song again.
            m_songCatalog.RequestSong(
                songToGet,
                song =>
                {
                    _nextPlaybackSong = song;
                    _loadReady = true;
                    m_nextSongButton.interactable = true;
                },
                () =>
                {
                    m_songName.text = "<color=yellow>Could not load song</color>";
                    _nextSongRequested = false;
                    _loadReady = false;
                });
            _nextSongRequested = true;
        }
    }

    private IEnumerator SwitchSong()
    {
        // if start button was pressed, wait for load
        while (!_loadReady)
        {
            yield return null;
            // Clearing _nextSongRequested, whether by a failed load, SetNextSong or OnDisable,
            // ends the wait without switching.
            if (!_nextSongRequested)
            {
                yield break;
            }
        }

        _timer = 0;
        // The flags are cleared before switching so that the next countdown requests the following
        // song from scratch.
        _nextSongRequested = false;
        _loadReady = false;
        analytics.OnPlaylistSongChanged();

        CurrentSong.song = _nextPlaybackSong;
        playbackController.Song = _nextPlaybackSong;
        songPlayerController.Song = _nextPlaybackSong;
        analytics.Song = _nextPlaybackSong;

        if (CurrentSong.song != null)
        {
            CurrentSong.isPreview = m_songCatalog.ShouldPreview(CurrentSong.song);
            _hideableWidget.HideFast();
            // Waits one frame after hiding the widget, then picks the song that follows the new
            // current one.
            yield return null;
            SetNextSong(GetNextSong());
            FourChordsAudioSession.Instance.createSong(CurrentSong.song, false);

            if (practiceController != null)
            {
                practiceController.gameObject.SetActive(false);
            }
            playbackController.Play();
        }
    }

    private void UpdateSongName(string newName = "")
    {
        // An empty argument means the next song's title is used; SetNextSong passes no argument
        // only when that song is not null.
        m_songName.text = newName != string.Empty ? newName : _nextSong.title;
    }

	public void SetTimeLeft(float timeLeft)
	{
        if (_hideableWidget.isActiveAndEnabled)
        {
            _timer = timeLeft;
            CheckHidden();
            // While disabled or without a next song, each call only refreshes the next song and
            // leaves the timer text unchanged.
            if (!IsEnabled || _nextSong == null)
            {
                SetNextSong(GetNextSong());
                return;
            }

            // Below 0.1 s with the song loaded, the switch starts; otherwise a request is made
            // only if none is pending.
            if (_timer < 0.1f && _loadReady)
            {
                StartCoroutine(SwitchSong());
            }
            else if (!_nextSongRequested)
            {
                _loadReady = false;
                PrepareNextSong();
            }
        
            // Shows whole seconds, truncated: 9.7 appears as "9s".
            m_timer.text = ((int)_timer).ToString() + "s";
        }
    }

    public void CheckHidden()
    {
        if (_hideableWidget == null)
        {
            return;
        }

        // && binds tighter than ||, so a missing next song always hides the widget; with a song,
        // it hides above ten seconds and shows below; exactly ten changes nothing.
        if (_nextSong == null || _timer > TimeToShow && !_hideableWidget.IsHidden())
        {
            _hideableWidget.HideFast();
        }
        else if (_timer < TimeToShow && _hideableWidget.IsHidden())
        {
            _hideableWidget.Show();
        }
    }
}
