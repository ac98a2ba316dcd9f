/*
 * Shows the account's age group, localized gender and email in three text fields, refilling all
 * three from GuitarDiaryManager each time the object is enabled. While the object exists, the
 * manager's age-group and gender change events keep the first two current. The email is refreshed
 * only on enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccountSectionAccountDetails : MonoBehaviour
{
    [SerializeField]
    private Text ageText;
    [SerializeField]
    private Text genderText;
    [SerializeField]
    private Text emailText;

    private void OnEnable()
    {
        ageText.text = GuitarDiaryManager.Instance().GetAgeGroup();
        // The localization term is "Account_Gender" plus the raw gender string, with the raw
        // gender passed as the fallback text.
        genderText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_Gender" + GuitarDiaryManager.Instance().GetGender(), GuitarDiaryManager.Instance().GetGender());
        emailText.text = GuitarDiaryManager.Instance().GetEmail();
    }

    private void Start()
    {
        GuitarDiaryManager.Instance().onAgeGroupChanged += HandleAgeGroupChanged;

        GuitarDiaryManager.Instance().onGenderChanged += HandleGenderChanged;
    }

    private void OnDestroy()
    {
        GuitarDiaryManager.Instance().onAgeGroupChanged -= HandleAgeGroupChanged;
        GuitarDiaryManager.Instance().onGenderChanged -= HandleGenderChanged;
    }

    private void HandleAgeGroupChanged(string ageGroup)
    {
        ageText.text = ageGroup;
    }

    private void HandleGenderChanged(string gender)
    {
        // Rereads the gender from the manager rather than using the passed value, building the
        // same term as OnEnable.
        genderText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_Gender" + GuitarDiaryManager.Instance().GetGender(), GuitarDiaryManager.Instance().GetGender());
    }
}
