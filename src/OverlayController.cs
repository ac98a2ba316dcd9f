/*
 * Singleton that spawns overlay prefabs under its own transform and tracks the topmost one as
 * currentPrefab. ShowOverlay picks a prefab by OverlayType from the serialized prefabs list: index
 * 0 is Standard, 1 is Input, 2 is Progress and 3 is Loading. It instantiates that prefab as the
 * last child and forwards the arguments to the overlay's Show method. The error, input-text and
 * progress members act on currentPrefab, so they work only while the top overlay is of the
 * matching kind. Dismiss closes the top overlay and makes the new last child current, which gives
 * stack-like behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class OverlayController : StateBehaviour {
  private static OverlayController instance;

  [SerializeField]
  private List<GameObject> prefabs;

  private GameObject currentPrefab;
  /// <summary>
  /// Looked up from currentPrefab on every access; it is null when the top overlay is not an input
  /// overlay.
  /// </summary>
  private InputOverlay inputOverlay
  {
    get { return currentPrefab.GetComponent<InputOverlay>(); }
    set { inputOverlay = value; }
  }

  private ProgressOverlay progressOverlay{
    get { return currentPrefab.GetComponent<ProgressOverlay>(); }
    set { progressOverlay = value; }
  }

  public static OverlayController Instance { get { return instance; } }
 

  public string InputString {
    get{ return inputOverlay.InputField.text; }
  }

  /// <summary>
  /// The first instance registers itself, and any later copy destroys its own GameObject, so
  /// Instance stays unique.
  /// </summary>
  void Awake(){
    if (instance == null) {
      instance = this;
    } else {
      Destroy (gameObject);
    }
  }

  public void ShowError(string message) {
    inputOverlay.ShowError (message);
  }

  public void DismissError() {
    inputOverlay.DismissError();
  }

  public void ChangeProgress (float value) {
    // Activates the overlay first so the progress update lands on a visible overlay.
    currentPrefab.SetActive(true);
    progressOverlay.ChangeProgress (value);

  }
    
  public void Dismiss() {
    if (currentPrefab) {
      // Overlays implementing IOverlay close themselves; anything else is detached and destroyed
      // here.
      if (currentPrefab.GetComponent<IOverlay> () != null) {
        currentPrefab.GetComponent<IOverlay>().Dismiss();
      } else {
        // Destroy is deferred to the end of the frame, so detaching first keeps the object out of
        // childCount and GetChild below.
        currentPrefab.transform.SetParent (null);
        Destroy (currentPrefab);
      }
    }

    // The last child is the most recently spawned overlay still present, so it becomes current.
    // With no children left, currentPrefab keeps its previous value.
    if (transform.childCount > 0) {
      var subView = transform.GetChild (transform.childCount - 1);
      if (subView != null) {
        this.currentPrefab = subView.gameObject;
      } else {
        this.currentPrefab = null;
      }
    }
  }

  public void ShowOverlay (OverlayType type = OverlayType.Standard, string name = "", string title = "", string description = "", string inputPlaceholder = "",
                           string confirmButtonText = "OK", string subButtonText = "", bool showCloseButton = false, 
                           Sprite backgroundImage = null, Color? backgroundColor = null, Action onCloseButtonPressed = null, Action onConfirmButtonPressed = null,
                           Action onSubButtonPressed = null, Action onInputValueChanged = null, Action<float> onProgressChanged = null, Action onProgressCompleted = null) {

    switch (type) {
    case OverlayType.Standard:
      SpawnOverlay (prefabs[0]);
      currentPrefab.GetComponent<StandardOverlay> ().ShowStandardOverlay(name, title, description, backgroundColor, backgroundImage, confirmButtonText, 
                                              subButtonText, showCloseButton, onConfirmButtonPressed, onSubButtonPressed, onCloseButtonPressed);
      break;
    
    case OverlayType.Input:
      SpawnOverlay (prefabs[1]);
      // Input overlays always get a close button whatever showCloseButton says, and subButtonText
      // is not passed.
      currentPrefab.GetComponent<InputOverlay> ().ShowInputOverlay(name, title, description, backgroundColor, backgroundImage, 
                                                                        confirmButtonText, true, onConfirmButtonPressed, onCloseButtonPressed, inputPlaceholder, onInputValueChanged);
      break;

    case OverlayType.Progress:
      SpawnOverlay(prefabs[2]);
      // Progress overlays never show a close button.
      currentPrefab.GetComponent<ProgressOverlay>().ShowProgressOverlay(name, title, description, backgroundColor, backgroundImage,
                                                                          confirmButtonText, false, onConfirmButtonPressed, onCloseButtonPressed,
                                                                          onProgressChanged, onProgressCompleted);
      break;

    case OverlayType.Loading:
      // Loading spawns prefabs[3] under this controller's own transform.
      ShowLoading (gameObject.transform);
      break;

    default:
      break;
    }
  }

  void SpawnOverlay(GameObject prefab) {
    currentPrefab = Instantiate (prefab);
    currentPrefab.SetActive(true);
    // worldPositionStays false keeps the prefab's local layout, and making it the last sibling
    // draws it above earlier overlays.
    currentPrefab.transform.SetParent (gameObject.transform, false);
    currentPrefab.transform.SetAsLastSibling ();
  }

  public void ShowLoading(Transform parent) {
    SpawnOverlay(prefabs[3]);
    // Re-parents the loading overlay under any transform while keeping its local layout. It stays
    // currentPrefab even though it is no longer this controller's child.
    currentPrefab.transform.SetParent (parent, false);
  }
}
