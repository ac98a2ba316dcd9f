/*
 * Runs the capo controls: an on/off button, a bar whose sprite and fret number follow the on
 * state, and a fret changer panel that moves the selected fret within 1 to 7. The unlock flag is
 * read from PlayerPrefs and gates turning the capo on. Every change of the on state goes through
 * EnableCapo, which also opens or closes the fret changer. Listeners on m_onCapoValueChange always
 * receive the fret in effect, or 0 when the capo is off. The static Instance lets other code ask
 * IsEnabledAndActive without a reference.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CapoTool : MonoBehaviour
{
    // Inspector fields
    [Header("Capo button")]
    public Image m_capoButtonEnabled;
    public Image m_capoButtonDisabled;
    [Header("Capo bar")]
    public Image m_capoBar;
    public Sprite m_capoBarEnabledReference;
    public Sprite m_capoBarDisabledReference;
    public Text m_capoBarFretNumber;
    [Header("Capo fret changer")]
    public GameObject m_fretChanger;
    public GameObject m_acceptChangeButton;
    public UnityEventWithInt m_onCapoValueChange;
    public UnityEvent m_onCapoToggled;
    public Color m_selectableTextColor;
    public Color m_selectedTextColor;
    public GameObject m_capoUnderBar;

    // Classvariables
    bool _capoEnabled;
    /// <summary>
    /// Holds the on state saved when ToggleRemember hides the tool, so showing it again restores
    /// that state.
    /// </summary>
    bool _capoWasEnabled;
    /// <summary>
    /// Starts at 1, inside the 1 to 7 range that CapoFretChanged clamps to.
    /// </summary>
    int _selectedCapo = 1;
    bool _fretChangerEnabled = false;
    /// <summary>
    /// Starts true and gates both the visibility of the first child and the result of
    /// IsEnabledAndActive.
    /// </summary>
    bool _capoAvailable = true;
    public static CapoTool Instance;
    bool _capoUnlocked = false;

    /// <summary>
    /// Returns true if the capo tool has been unlocked in the path.
    /// </summary>
    public bool IsCapoToolUnlocked
    {
        get
        {
            return PlayerPrefs.GetInt("MELNOVEL_PATH_CAPO_ENABLED", 0) != 0;
        }
        // Writes 1 or 0 under the same key that Awake and OnEnable read; the cached _capoUnlocked
        // only picks up the change on the next OnEnable.
        set
        {
            PlayerPrefs.SetInt("MELNOVEL_PATH_CAPO_ENABLED", value ? 1 : 0);
        }
    }

    void Awake()
    {
        // The last instance to run Awake is the one that IsEnabledAndActive reports on.
        Instance = this;
        _capoUnlocked = PlayerPrefs.GetInt("MELNOVEL_PATH_CAPO_ENABLED", 0) != 0; 
        // On an active object, Unity calls OnEnable right after Awake, and OnEnable turns the capo
        // off again.
        EnableCapo(_capoUnlocked);
    }

    public static bool IsEnabledAndActive()
    {
        if (Instance == null)
            return false;

        // Returns true only when the capo is available and currently on; returns false when no
        // instance exists.
        return Instance._capoAvailable && Instance._capoEnabled;
    }

    void OnEnable()
    {
        // the button is only enabled when lesson says so
        _capoUnlocked = PlayerPrefs.GetInt("MELNOVEL_PATH_CAPO_ENABLED", 0) != 0;
        transform.GetChild(0).gameObject.SetActive(_capoAvailable && _capoUnlocked);
        UpdateCapoFretText();
        // EnableCapo(false) on the next line calls EnableCapoFretChange again and sends 0 to value
        // listeners, so each enable starts with the capo off.
        EnableCapoFretChange(false);
        EnableCapo(false);
        if (m_capoUnderBar != null)
        {
            m_capoUnderBar.SetActive(_capoAvailable && _capoUnlocked);
        }
        
    }

    public void ToggleCapo()
    {
        // While locked, this always turns the capo off.
        EnableCapo(!_capoEnabled && _capoUnlocked);
    }

    /// <summary>
    /// Used to determine functionality of capo in scene change.
    /// </summary>
    /// <param name="enabled"></param>
    public void ToggleRemember(bool enabled)
    {
        // Masking with the unlock flag keeps a locked tool hidden even when asked to show.
        // Example: capo on, ToggleRemember(false) stores true and turns it off;
        // ToggleRemember(true) turns it back on.
        enabled &= _capoUnlocked;
        if (!enabled)
        {
            _capoWasEnabled = _capoEnabled;
        }
        EnableCapo(enabled ? _capoWasEnabled : false);

        transform.GetChild(0).gameObject.SetActive(enabled);
        if (m_capoUnderBar != null)
        {
            m_capoUnderBar.SetActive(enabled);
        }
        
    }

    void EnableCapo(bool enabled)
    {
        _capoEnabled = enabled;
        // The bar is re-enabled first so that a missing sprite below can hide it.
        m_capoBar.enabled = true;
        m_capoButtonEnabled.gameObject.SetActive(_capoEnabled);
        m_capoButtonDisabled.gameObject.SetActive(!_capoEnabled);
        Sprite barSprite = _capoEnabled ? m_capoBarEnabledReference : m_capoBarDisabledReference;
        if (barSprite == null)
            m_capoBar.enabled = false;
        else
            m_capoBar.sprite = barSprite;

        m_capoBarFretNumber.gameObject.SetActive(_capoEnabled);
        // Turning the capo on also opens the fret changer, and turning it off closes it.
        EnableCapoFretChange(enabled);

        // With fret 3 selected, listeners get 3 when the capo is turned on and 0 when it is turned
        // off.
        m_onCapoValueChange.Invoke(enabled ? _selectedCapo : 0);
    }

    /// <summary>
    /// If capo is enabled this toggles the change fret buttons
    /// </summary>
    public void ToggleCapoFretChange()
    {
        // Does nothing while the capo is off.
        if (_capoEnabled)
        {
            EnableCapoFretChange(!_fretChangerEnabled);
        }
    }

    /// <summary>
    /// Enable/disable capo up/down buttons
    /// </summary>
    /// <param name="enabled"></param>
    public void EnableCapoFretChange(bool enabled)
    {
        // The changer can only be open while the capo is on.
        bool targetState = _capoEnabled ? enabled : false;
        _fretChangerEnabled = targetState;
        m_fretChanger.SetActive(targetState);
        m_acceptChangeButton.SetActive(targetState);
        // Fires on every call, even when the state does not change.
        m_onCapoToggled.Invoke();
        // The text color shows whether the fret number is being edited.
        m_capoBarFretNumber.color = (targetState) ? m_selectedTextColor : m_selectableTextColor;
    }

    /// <summary>
    /// Change capo position
    /// </summary>
    /// <param name="fretDelta"></param>
    public void CapoFretChanged(int fretDelta)
    {
        // At 7, adding +1 stays at 7. At 2, adding -3 gives 1. Listeners are called even when
        // clamping leaves the value unchanged or the capo is off.
        _selectedCapo = Mathf.Clamp(_selectedCapo + fretDelta, 1, 7);
        UpdateCapoFretText();
        m_onCapoValueChange.Invoke(_selectedCapo);
    }

    void UpdateCapoFretText()
    {
        m_capoBarFretNumber.text = _selectedCapo.ToString();
    }

}
