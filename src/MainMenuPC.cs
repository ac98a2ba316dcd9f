using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MainMenuPC : MonoBehaviour {
    // Observes for selections to set the selected game object, where to go back to
    public SelectableObserver selObserver;

    // The settings popup for accessing the Settings screen
    public SettingsPopup settingsPopup;

    // The info popup for displaying "how to play" info
    public InfoPopup infoPopup;

    // The background blur
    public Blur bgBlur;

    // The experience bar
    public ExperienceBar expBar;

    // The player level manager
    public PlayerLevelManager playerLevelManager;

    // The selected game object
    private GameObject selectedGameObject;

    // Indicates if the game object should be selected after a popup is closed
    private bool selectGameObject;

    // The key for PlayerPrefs determining if we have shown the info popup 
    // to the user on first installation.
    private string seenInfoKey = "seen_welcome_info";

    private void Start() {
        GuitarDiaryManager.Instance();
        SetSelectedGameObject(EventSystem.current.currentSelectedGameObject);
    }

    private void OnEnable() {
        selObserver.onSelectedGameObjectChanged.AddListener(SetSelectedGameObject);
        selectGameObject = true;

        if (PlayerPrefs.GetInt(seenInfoKey, 0) == 0) {
            infoPopup.ShowInfoPopup();
            PlayerPrefs.SetInt(seenInfoKey, 1);
        }

        bgBlur.Hide();

        PlayerLevelManager.LevelAdvancement adv = playerLevelManager.GetCurrentLevelAdvancement();
        expBar.SetExperienceFill(adv.currentExp, adv.requiredToLevelExp);
    }

    private void OnDisable() {
        selObserver.onSelectedGameObjectChanged.RemoveListener(SetSelectedGameObject);
    }

    private void Update() {
        if (selectGameObject && !AnimateScreenTransition.IsTransitioning()) {
            if (selectedGameObject != null) {
                EventSystem.current.SetSelectedGameObject(selectedGameObject);
            }

            selectGameObject = false;
        }
    }

    /// <summary>
    /// Handler for back button presses on the keyboard/button.
    /// </summary>
    public void BackPressed() {
        if (!settingsPopup.hidden) {
            settingsPopup.BackPressed();
        }
    }

    public void ExitPressed() {
        Application.Quit();
    }

    /// <summary>
    /// Sets the selected game object.
    /// </summary>
    /// <param name="go"></param>
    public void SetSelectedGameObject(GameObject go) {
        if (go != null && go.transform.IsChildOf(transform)) {
            selectedGameObject = go;
        }
    }
}
