/*
 * Drives a song entry's playlist controls. It shows the add or the remove graphic depending on
 * whether the song is in the stored playlist, passes add and remove to the online catalog if one
 * exists and otherwise to the offline one, and moves the song within the playlist. The sorting
 * buttons are shown only while the song list's current category is the playlist, with names
 * compared case-insensitively. SetSongID must be called first: without a song, the actions log an
 * error or return.
 */
using UnityEngine;

public class PlaylistHandler : MonoBehaviour
{
	[SerializeField]
	private GameObject _addToPlaylistGraphic;
	[SerializeField]
	private GameObject _removeFromPlaylistGraphic;
	[SerializeField]
	private GameObject _sortingButtons;

	private Song _song;

	private OfflineSongCatalog _offlineCatalogRef = null;
	private OnlineSongCatalog _onlineCatalogRef = null;
	/// <summary>
	/// Static, so one lookup serves every instance; Unity's == null is true for a destroyed object,
	/// so a destroyed controller gets looked up again.
	/// </summary>
	private static SongListController _controllerRef = null;
	private SongCategoryListCollection songCategoryListCollection;

	private void OnEnable()
	{
		//  The SongCatalog's are going to be instantiated at runtime, so we need to re-search for them each time in order to connect them.
		if (_onlineCatalogRef == null)
		{
			_onlineCatalogRef = FindObjectOfType<OnlineSongCatalog>();
		}

		if (_offlineCatalogRef == null)
		{
			_offlineCatalogRef = FindObjectOfType<OfflineSongCatalog>();
		}

		if (_controllerRef == null)
		{
			_controllerRef = FindObjectOfType<SongListController>();
		}

		if (_controllerRef != null)
		{
			if (_onlineCatalogRef != null || _offlineCatalogRef != null)
			{
				// When both catalogs exist, the online catalog's playlist name is used.
				string playlistName = _onlineCatalogRef != null ? _onlineCatalogRef.MyPlaylistName : _offlineCatalogRef.MyPlaylistName;
				_sortingButtons.SetActive(_controllerRef.Category.GetName().ToLower() == playlistName.ToLower());
			}
		}

		if (songCategoryListCollection == null)
		{
			songCategoryListCollection =  FindObjectOfType<SongCategoryListCollection>();
		}

		SetGraphics();
	}

	public void ToggleButtons(bool visible)
	{
		if (_controllerRef != null)
		{
			if (_onlineCatalogRef != null || _offlineCatalogRef != null)
			{
				string playlistName = _onlineCatalogRef != null ? _onlineCatalogRef.MyPlaylistName : _offlineCatalogRef.MyPlaylistName;
				// Hiding always turns the sorting buttons off; showing applies the same
				// playlist-category test as OnEnable.
				_sortingButtons.SetActive(visible ? _controllerRef.Category.GetName().ToLower() == playlistName.ToLower() : false);
			}
		}
	}

	public void AddSong()
	{
		if (_song != null)
		{
			songCategoryListCollection.selectedFirst = true;
			if (_onlineCatalogRef != null)
			{
				_onlineCatalogRef.AddSongToMyPlaylist(_song);
			}
			else if (_offlineCatalogRef != null)
			{
				_offlineCatalogRef.AddSongToMyPlaylist(_song);
			}
			SetGraphics();
		}
		else
		{
			Debug.LogError("Associated song was null.");
		}
	}


	public void RemoveSong()
	{
		if (_song != null)
		{
			songCategoryListCollection.selectedFirst = true;
			if (_onlineCatalogRef != null)
			{
				_onlineCatalogRef.RemoveSongFromMyPlaylist(_song);
			}
			else if (_offlineCatalogRef != null)
			{
				_offlineCatalogRef.RemoveSongFromMyPlaylist(_song);
			}
			SetGraphics();
		}
		else
		{
			Debug.LogError("Associated song was null.");
		}
	}

	public void MoveSongInList(int direction)
	{
		if (_song != null)
		{
			// The order is changed in PlayerProfile first, and then the catalog refreshes its
			// playlist view from it.
			PlayerProfile.PlaylistMoveSong(GetSongID(), direction);
			if (_onlineCatalogRef != null)
			{
				_onlineCatalogRef.UpdateMyPlaylist();
			}
			else if (_offlineCatalogRef != null)
			{
				_offlineCatalogRef.UpdateMyPlaylist();
			}
		}
	}

	public void SetSongID(Song song)
	{
		_song = song;
		SetGraphics();
	}

	private string GetSongID()
	{
		return _song.songIdInList;
	}

	public void SetGraphics()
	{
		if (_song != null)
		{
			string idToFind = GetSongID();
			// Reads through the PlaylistSongs getter, so stored ids are loaded if the in-memory
			// list is still empty.
			bool found = PlayerProfile.PlaylistSongs.Find(p => p == idToFind) != null;
            _addToPlaylistGraphic.SetActive(!found);
	        _removeFromPlaylistGraphic.SetActive(found);
		}
	}
}
