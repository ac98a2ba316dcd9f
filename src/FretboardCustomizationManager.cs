/*
 * Applies a chosen fretboard look: a background sprite and label colour sent out through events,
 * and tuner headstock, peg, handle and guide colours set directly. The chosen unlock tier is
 * cached in a field and written through to PlayerPrefs. The last started instance is kept in a
 * static field so the static HasCustomFretboards and HasLimitedAccess checks can answer. Selecting
 * by tier finds the first array entry whose playerTierToUnlock matches, then SelectCustomFretboard
 * applies the fretboard and then the tuner.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class FretboardCustomizationManager : MonoBehaviour, IRewardManager
{
    [Header("Fretboards")]
    public CustomFretboard[] fretBoards;

    [Header("Tuner")]
    public Image tunerHeadstockImage;
    public Image[] tunerPegs;
    public Image[] tunerHandles;
    public Text[] tunerOnGuides;
    public Text[] tunerOffGuides;
    public ToggleHighlightText[] tunerHandleTexts;

    [Header("Options")]
    public bool hasLimitedAccess = false;

    [Header("Customization")]
    public UnityEventWithSprite onBackgroundChanged;
    public UnityEventWithColor onLabelColorChanged;

    bool customizeFretboard = true;
    bool customizeTuner = true;

    /// <summary>
    /// Minus one marks the value as not yet read, so the getter loads it from PlayerPrefs on first
    /// access.
    /// </summary>
    int _currentlySelectedFretboardTier = -1;

    private string selectedFretboardKey = "selected_fretboard_number";

    static FretboardCustomizationManager _instance;

    public int currentlySelectedFretboardTier
    {
        get
        {
            if (_currentlySelectedFretboardTier < 0)
            {
                _currentlySelectedFretboardTier = PlayerPrefs.GetInt(selectedFretboardKey, 0);
            }

            return _currentlySelectedFretboardTier;
        }

        set
        {
            _currentlySelectedFretboardTier = value;
            PlayerPrefs.SetInt(selectedFretboardKey, _currentlySelectedFretboardTier);
        }
    }

    /// <summary>
    /// Both static checks answer false until some instance has run Start and set _instance; this
    /// one also needs more than one fretboard, so a single entry means there is no choice to offer.
    /// </summary>
    public static bool HasCustomFretboards
    {
        get
        {
            if (_instance != null && _instance.fretBoards.Length > 1)
            {
                return true;
            }

            return false;
        }
    }
    public static bool HasLimitedAccess
    {
        get
        {
            if (_instance != null)
            {
                return _instance.hasLimitedAccess;
            }

            return false;
        }
    }

    void Start()
    {
        _instance = this;

        SelectCustomFretboardForTier(currentlySelectedFretboardTier);
    }

    public void SelectCustomFretboard(CustomFretboard customFretboard)
    {
        // In Solnetor mode the background and label colour are left alone, while the tier is still
        // stored and the tuner still updated, since customizeTuner is never cleared here.
        if (AccessManager.IsSolnetorModeActive)
        {
            customizeFretboard = false;
        }
        else
        {
            customizeFretboard = true;
        }

        currentlySelectedFretboardTier = customFretboard.playerTierToUnlock;

        if (customizeFretboard)
        {
            SetFretboard(customFretboard);
        }
        if (customizeTuner)
        {
            SetTuner(customFretboard);
        }

        ReportToAnalytics(customFretboard);
    }

    void SetFretboard(CustomFretboard customFretboard)
    {
        Texture2D backgroundTexture = Resources.Load<Texture2D>("Fretboards/" + customFretboard.fretboardBackground);
        // The sprite spans the whole texture with a centred pivot and 100 pixels per unit, and
        // listeners receive it before the texture is passed to Resources.UnloadAsset.
        Sprite background = Sprite.Create(backgroundTexture, new Rect(0, 0, backgroundTexture.width, backgroundTexture.height), new Vector2(0.5f, 0.5f), 100);
        onBackgroundChanged.Invoke(background);

        onLabelColorChanged.Invoke(customFretboard.fretboardLabelColor);

        Resources.UnloadAsset(backgroundTexture);
    }

    void SetTuner(CustomFretboard customFretboard)
    {
        // Without a headstock image the whole tuner update is skipped, including pegs, handles and
        // guide colours.
        if (tunerHeadstockImage == null)
        {
            return;
        }

        Texture2D tunerTexture = Resources.Load<Texture2D>("Fretboards/" + customFretboard.tunerHeadstock);
        Sprite tunerSprite = Sprite.Create(tunerTexture, new Rect(0, 0, tunerTexture.width, tunerTexture.height), new Vector2(0.5f, 0.5f), 100);
        tunerHeadstockImage.sprite = tunerSprite;

        Resources.UnloadAsset(tunerTexture);

        //Peg Change
        foreach (Image peg in tunerPegs)
        {
            peg.sprite = customFretboard.tunerPeg;
        }

        //Handle change
        foreach (Image handle in tunerHandles)
        {
            handle.sprite = customFretboard.tunerHandle;
        }

        foreach (Text guide in tunerOffGuides)
        {
            guide.color = customFretboard.tunerGuideOffColor;
        }

        foreach (Text guide in tunerOnGuides)
        {
            guide.color = customFretboard.tunerGuideOnColor;
        }

        foreach (ToggleHighlightText handleText in tunerHandleTexts)
        {
            // Handle texts get separate colours for the unselected and selected toggle states.
            handleText.normal = customFretboard.tunerOffTextColor;
            handleText.selected = customFretboard.tunerOnTextColor;
        }
    }

    /// <summary>
    /// Only the first fretboard with a matching tier is applied; when none matches nothing changes,
    /// not even the stored tier.
    /// </summary>
    public void SelectCustomFretboardForTier(int tier)
    {
        for (int i = 0; i < fretBoards.Length; i++)
        {
            if (fretBoards[i].playerTierToUnlock == tier)
            {
                SelectCustomFretboard(fretBoards[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Returns the preview of the first fretboard unlocked at the given tier, or null when no entry
    /// uses that tier.
    /// </summary>
    public Sprite GetRewardPreviewImage(int tier)
    {
        for (int i = 0; i < fretBoards.Length; i++)
        {
            if (fretBoards[i].playerTierToUnlock == tier)
            {
                return fretBoards[i].fretboardPreviewImage;
            }
        }

        return null;
    }

    void ReportToAnalytics(CustomFretboard fretboard)
    {
    }
}
