/*
 * Toggles the search container, except when Space is held while the song list reports search
 * typing.
 */
using UnityEngine;

public class SearchInputHandler : MonoBehaviour {

    public HideableUIWidget searchContainer;
	
    public void EditPressed()
    {
        if(Input.GetKey(KeyCode.Space) && SongListController.typingSearch)
        {
            return;
        }

        searchContainer.ToggleHidden();
    }
}
