/*
 * A settings row that shows a name and the current choice, loading its choice labels from
 * AudioOptionsMapper by identifier each time it is enabled. Tapping it opens the shared
 * DetailOptions list with these labels and the stored disabled indices. The picked index returns
 * through SettingSelected, which updates the label and raises onSettingSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PopupSettingMultipleChoice : MonoBehaviour {
    [System.Serializable]
    public class SelectedSetting : UnityEvent<int> { }
    public SelectedSetting onSettingSelected;

    public string audioOptionIdentifier;
    public string[] choices = null;
    public Text settingNameText;
    public Text currentSettingText;
    public Button elementButton;

    public DetailOptions detailOptions;    

	private int[] disabledChoicesArray;
    private bool _isEnabled = true;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;

            // Without a button the flag is stored but nothing is greyed out.
            if (elementButton != null)
            {
                elementButton.interactable = _isEnabled;
            }
            else
            {
                Debug.LogWarning("Element Button not set! IsEnabled value not effective.");
            }
        }
    }

    private void OnEnable()
    {
        AudioOptionsMapper.AudioOption option = AudioOptionsMapper.Instance.GetAudioOptionFor(audioOptionIdentifier);
            
        // Replaces any labels set in the inspector each time the row is enabled.
        choices = option.choices;
    }

    public void SetupSetting( string settingName, int currentSetting, int[] disabledChoices )
    {
        Debug.LogWarning("SetupSetting settingNameText is being set");

        settingNameText.text = settingName;

        SetCurrentlySelected(currentSetting);

        SetDisabledChoices( disabledChoices );
    }

    public void SetCurrentlySelected( int selected )
    {
        // Expects a valid index into choices; no range check is done here.
        currentSettingText.text = choices[selected];
    }

    public void SetDisabledChoices( int[] disabledChoices )
    {
        disabledChoicesArray = disabledChoices;
    }

    public void SettingSelected( int choice )
    {
	    // Ignores -1 and out-of-range picks, for example index 3 with three choices.
	    if ( choice > -1 && choice < choices.Length )
        {
		    currentSettingText.text = choices[choice];        	
		    onSettingSelected.Invoke( choice );
	    }
    }

    public void GoToSelection()
    {
        if (detailOptions != null)
        {
            // DetailOptions drops its previous listener, so only this row receives the pick.
            detailOptions.OpenDetailOptions(settingNameText.text, choices, disabledChoicesArray, new UnityAction<int>( SettingSelected ) );  
        }
    }
}
