/*
 * MonoBehaviour that drives an account screen made of five panels: a create-or-login choice,
 * login, logged-in summary, create account and edit account. Each Transition method shows exactly
 * one panel and records it in currentState, and validation, gender slider handling and the Do/Save
 * actions all branch on that state. Login, logout, sign-up and account edits go through the
 * GuitarDiaryManager singleton with callbacks that show a status line and re-enable the pressed
 * button. Start subscribes to the manager's age group and gender events so the logged-in labels
 * follow later changes, and OnDestroy removes those handlers. Forgotten passwords go through an
 * InputPrompt and then BackendController, with the result shown in an InformationPopup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class AccountTab : MonoBehaviour {

    // Base UI for different states
    public GameObject LogInOrCreateStateUI;
    public GameObject LogInStateUI;
    public GameObject LoggedInStateUI;
    public GameObject CreateAccountStateUI;
    public GameObject editAccountStateUI;
    /// <summary>
    /// Used for the text of failure messages and to tint the header of the field that failed
    /// validation; every success path resets these to white.
    /// </summary>
    public Color errorMessageColor;

    // Account State UI
    [Header("Create Account State")]
    public InputField passwordInput;
    public InputField retypePasswordInput;
    public InputField emailInput;

    public Text passwordHeader;
    public Text retypePasswordHeader;
    public Text emailHeader;
    public Text errorMessage;

    public Slider genderSlider;
    public GameObject maleActiveText;
    public GameObject femaleActiveText;

    public NaviButton signupButton;

    public Dropdown ageGroupDropdown;

    public Toggle genderOptOut;
    /// <summary>
    /// Switched on each time the create account panel is entered; none of the other transitions
    /// switch it off.
    /// </summary>
    public GameObject GDPRCompliance;

	// Logged In state UI
	[Header("Logged in State")]
	public Text ageGroupTextLoggedIn;
	public Text genderTextLoggedIn;
    public Text emailTextLoggedIn;
    public Text errorMessageLoggedIn;

    public NaviButton logoutButton;

	// Login State UI
	[Header("Login State")]
    public InputField emailInputLogin;
    public InputField passwordInputLogin;
    public Text emailHeaderLogin;
    public Text errorMessageLogin;

    public NaviButton loginButton;

	// Edit Account State UI
	[Header("Edit Account State")]
	public InputField emailInputEditAccount;
	public Text emailHeaderEditAccount;
	public Text errorMessageEditAccount;

	public Slider genderSliderEditAccount;
	public GameObject maleActiveTextEditAccount;
	public GameObject femaleActiveTextEditAccount;

	public NaviButton saveButton;

	public Dropdown ageGroupEditDropdown;

	public Toggle genderOptOutEditAccount;

    // Current state of the UI
    AccountState currentState;
    /// <summary>
    /// The current value chooses which panel's widgets ValidateInputs, UpdateGenderToggle and
    /// ToggleGender act on. BASE and LOGGED_IN have no branch in those methods, so validation
    /// returns true and the gender methods do nothing.
    /// </summary>
    enum AccountState
    {
        BASE,
        SIGNUP,
        LOGIN,
        LOGGED_IN,
        EDIT_ACCOUNT
    }

	private void Start() {
		// Paired with the removals in OnDestroy so the manager stops calling these handlers once
		// this component is destroyed.
		GuitarDiaryManager.Instance().onAgeGroupChanged += SetAgeGroupAccountView;
		GuitarDiaryManager.Instance().onGenderChanged += SetGenderAccountView;
    }

	private void OnDestroy() {
		GuitarDiaryManager.Instance().onAgeGroupChanged -= SetAgeGroupAccountView;
		GuitarDiaryManager.Instance().onGenderChanged -= SetGenderAccountView;
	}

    private void OnEnable() {
        // Runs every time the tab becomes active, so the panel is chosen again from the current
        // login status instead of reusing the last panel shown.
        if(GuitarDiaryManager.Instance().IsLoggedInWithEmail())
        {
            TransitionToLoggedInStateUI();
        }
        else
        {
            TransitionToCreateOrLoginStateUI();
        }
    }

    /// <summary>
    /// Check whether the app should currently display the logged in or login state
    /// </summary>
    public void UpdateAccountTabLocation()
    {
        if(GuitarDiaryManager.Instance().IsLoggedInWithEmail())
        {
            TransitionToLoggedInStateUI();
        }
        else
        {
            TransitionToCreateOrLoginStateUI();
        }
    }

	// State transition functions
	public void TransitionToCreateOrLoginStateUI() {
		// Every transition sets all five panels explicitly so only one is visible whatever the
		// previous state was. Each also updates currentState, because validation and the gender
		// controls read it.
		LogInStateUI.SetActive(false);
		LogInOrCreateStateUI.SetActive(true);
		CreateAccountStateUI.SetActive(false);
		LoggedInStateUI.SetActive(false);
        editAccountStateUI.SetActive(false);
        currentState = AccountState.BASE;
	}

	public void TransitionToLogInStateUI() {
		LogInStateUI.SetActive(true);
		LogInOrCreateStateUI.SetActive(false);
		CreateAccountStateUI.SetActive(false);
		LoggedInStateUI.SetActive(false);
        editAccountStateUI.SetActive(false);
        currentState = AccountState.LOGIN;
    }

	public void TransitionToLoggedInStateUI() {
		LogInStateUI.SetActive(false);
		LogInOrCreateStateUI.SetActive(false);
		CreateAccountStateUI.SetActive(false);
        LoggedInStateUI.SetActive(true);
        editAccountStateUI.SetActive(false);

		// The labels are filled from the manager on every entry to this panel; later changes
		// arrive through SetAgeGroupAccountView and SetGenderAccountView.
		ageGroupTextLoggedIn.text = GuitarDiaryManager.Instance().GetAgeGroup();
		genderTextLoggedIn.text = GuitarDiaryManager.Instance().GetGender();
		emailTextLoggedIn.text = GuitarDiaryManager.Instance().GetEmail();
        currentState = AccountState.LOGGED_IN;
    }

	public void TransitionToCreateAccountStateUI() {
		GDPRCompliance.SetActive(true);
		LogInStateUI.SetActive(false);
		LogInOrCreateStateUI.SetActive(false);
		CreateAccountStateUI.SetActive(true);
		LoggedInStateUI.SetActive(false);
		editAccountStateUI.SetActive(false);
		currentState = AccountState.SIGNUP;
    }

	public void TransitionToEditAccountStateUI() {
		LogInStateUI.SetActive(false);
		LogInOrCreateStateUI.SetActive(false);
		CreateAccountStateUI.SetActive(false);
		LoggedInStateUI.SetActive(false);
		editAccountStateUI.SetActive(true);
		
		// Hides any error left over from an earlier save attempt.
		errorMessageEditAccount.gameObject.SetActive(false);

		emailInputEditAccount.text = GuitarDiaryManager.Instance().GetEmail();
		// The controls are set from the stored gender. "n/a" is matched in any letter case, but
		// "Male" must match exactly; any other value puts the slider at 1 and highlights the
		// female text.
		genderSliderEditAccount.interactable = true;
		if (GuitarDiaryManager.Instance().GetGender().ToLower() == "n/a") {
			genderSliderEditAccount.value = 0;
			maleActiveTextEditAccount.SetActive(false);
			femaleActiveTextEditAccount.SetActive(false);
			genderOptOutEditAccount.isOn = true;
			// Besides setting isOn, this explicitly invokes the ToggleDispatcher's
			// onToggleChangedOn event, so its listeners run just as they would for a user turning
			// the opt-out on.
			genderOptOutEditAccount.GetComponent<ToggleDispatcher>().onToggleChangedOn.Invoke();
		} else if (GuitarDiaryManager.Instance().GetGender() == "Male") {
			genderSliderEditAccount.value = 0;
			maleActiveTextEditAccount.SetActive(true);
			femaleActiveTextEditAccount.SetActive(false);
		} else {
			genderSliderEditAccount.value = 1;
			femaleActiveTextEditAccount.SetActive(true);
			maleActiveTextEditAccount.SetActive(false);
		}

		// Maps the stored age group to its dropdown index, for example "25-34" to 3. A value that
		// matches no case leaves the dropdown at whatever index it already had.
		switch (GuitarDiaryManager.Instance().GetAgeGroup().ToLower()) {

			case "n/a":
				ageGroupEditDropdown.value = 0;
				break;
			case "13-17":
				ageGroupEditDropdown.value = 1;
				break;
			case "18-24":
				ageGroupEditDropdown.value = 2;
				break;
			case "25-34":
				ageGroupEditDropdown.value = 3;
				break;
			case "35-54":
				ageGroupEditDropdown.value = 4;
				break;
			case "55+":
				ageGroupEditDropdown.value = 5;
				break;

		}
		// Updates the caption to match the new value; SaveUserInfo sends captionText, so a stale
		// caption would send the wrong age group.
		ageGroupEditDropdown.RefreshShownValue();
		currentState = AccountState.EDIT_ACCOUNT;

	}

	/// <summary>
	/// Handler for the manager's onGenderChanged event; it only updates the logged-in label.
	/// </summary>
	public void SetGenderAccountView (string gender) {
		genderTextLoggedIn.text = gender;
	}

	/// <summary>
	/// Handler for the manager's onAgeGroupChanged event; it only updates the logged-in label.
	/// </summary>
	public void SetAgeGroupAccountView (string ageGroup) {
		ageGroupTextLoggedIn.text = ageGroup;
	}
    
    /// <summary>
    /// The gender toggle has changed somehow - change which text is highlighted
    /// </summary>
    public void UpdateGenderToggle()
    {
        // Slider value 0 means Male and any other value means Female, matching
        // GetGenderStringSignUp and GetGenderStringEditAccount.
        if(currentState == AccountState.SIGNUP)
        {
            if(genderSlider.value == 0)
            {
                maleActiveText.SetActive(true);
                femaleActiveText.SetActive(false);
            }
            else
            {
                maleActiveText.SetActive(false);
                femaleActiveText.SetActive(true);
            }
        }
        else if(currentState == AccountState.EDIT_ACCOUNT)
        {
            if(genderSliderEditAccount.value == 0)
            {
                maleActiveTextEditAccount.SetActive(true);
                femaleActiveTextEditAccount.SetActive(false);
            }
            else
            {
                maleActiveTextEditAccount.SetActive(false);
                femaleActiveTextEditAccount.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Toggle the gender - if the user taps this, it means they want the gender to change
    /// </summary>
    public void ToggleGender()
    {
        // Flips the slider of the active panel between 0 and 1, so any non-zero value becomes 0.
        if(currentState == AccountState.SIGNUP)
        {
            if(genderSlider.value == 0)
            {
                genderSlider.value = 1;
            }
            else
            {
                genderSlider.value = 0;
            }
            
        }
        else if(currentState == AccountState.EDIT_ACCOUNT)
        {
            if(genderSliderEditAccount.value == 0)
            {
                genderSliderEditAccount.value = 1;
            }
            else
            {
                genderSliderEditAccount.value = 0;
            }
        }
    }

    /// <summary>
    /// The user wants to change their age group
    /// </summary>
    public void AgeGroupValueChanged(float value)
    {
        if(currentState == AccountState.SIGNUP)
        {
        }
        else if(currentState == AccountState.EDIT_ACCOUNT)
        {
        }
    }

    /// <summary>
    /// The user is trying to log in using already existing credentials
    /// </summary>
    public void DoLogin()
    {
        // In the LOGIN state validation only requires an '@' in the email; the password is not
        // checked locally.
        if (ValidateInputs())
        {

            // The button stays disabled while the request is pending and is re-enabled in the
            // callback on both success and failure, which blocks duplicate submissions.
            loginButton.naviInteractable = false;
            errorMessageLogin.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_LOGIN", "LOGGING IN...");
            errorMessageLogin.color = Color.white;
            errorMessageLogin.gameObject.SetActive(true);

            // The status code is not used here; any failure shows the same retry message.
            GuitarDiaryManager.Instance().LoginUserWithEmail(emailInputLogin.text, passwordInputLogin.text, (bool success, int statusCode) =>
            {
                if (success)
                {
                    // Moving to the logged-in panel reads email, gender and age group back from
                    // the manager, so the labels show what it now holds.
                    TransitionToLoggedInStateUI();
                    errorMessageLogin.color = Color.white;
                    errorMessageLogin.gameObject.SetActive(false);
                }
                else
                {
                    errorMessageLogin.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_LOGINFAILED", "LOGIN FAILED. PLEASE TRY AGAIN");
                    errorMessageLogin.color = errorMessageColor;
                    errorMessageLogin.gameObject.SetActive(true);
                }

                loginButton.naviInteractable = true;
            });
        }
    }

    /// <summary>
    /// The user is trying to log out
    /// </summary>
    public void Logout()
    {
        // Logout has no local validation but uses the same disable, status text and re-enable
        // pattern as login.
        logoutButton.naviInteractable = false;
        errorMessageLoggedIn.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_LOGOUT", "LOGGING OUT...");
        errorMessageLoggedIn.color = Color.white;
        errorMessageLoggedIn.gameObject.SetActive(true);

        GuitarDiaryManager.Instance().LogoutCurrentUser((bool success, int statusCode) =>
        {
            if(success)
            {
                // On success the tab returns to the create-or-login choice.
                TransitionToCreateOrLoginStateUI();
                errorMessageLoggedIn.color = Color.white;
                errorMessageLoggedIn.gameObject.SetActive(false);
            }
            else
            {
                errorMessageLoggedIn.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_LOGOUTFAILED", "LOGOUT FAILED. PLEASE TRY AGAIN LATER");
                errorMessageLoggedIn.color = errorMessageColor;
                errorMessageLoggedIn.gameObject.SetActive(true);
            }

            logoutButton.naviInteractable = true;
        });
    }

	public void TestDropdownValue () {
		// Writes the sign-up dropdown's visible caption to the Unity log.
		Debug.Log(ageGroupDropdown.captionText.text);
	}

    /// <summary>
    /// Get a string representation of the gender
    /// </summary>
    string GetGenderStringSignUp()
    {
		// Returns "n/a", "Male" or "Female". The opt-out toggle overrides the slider, and a null
		// toggle counts as not opted out. For example, slider 1 with the toggle off gives
		// "Female".
		return (genderOptOut != null && genderOptOut.isOn) ? "n/a" : (genderSlider.value == 0 ? "Male" : "Female");
    }

	string GetGenderStringEditAccount () {
		// Same mapping as GetGenderStringSignUp, but it reads the edit account panel's toggle and
		// slider.
		return (genderOptOutEditAccount != null && genderOptOutEditAccount.isOn) ? "n/a" : (genderSliderEditAccount.value == 0 ? "Male" : "Female");
	}

	/// <summary>
	/// The user wants to create a new account
	/// </summary>
	public void DoSignup()
    {
        // In the SIGNUP state this checks email, password presence, length and retyped match
        // before anything is sent.
        if (ValidateInputs())
        {
            signupButton.naviInteractable = false;
            errorMessage.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_CREATINGACCOUNT", "CREATING ACCOUNT...");
            errorMessage.color = Color.white;
            errorMessage.gameObject.SetActive(true);

			// The age group is sent as the dropdown's visible caption in lower case, the same form
			// the switch in TransitionToEditAccountStateUI compares against.
			GuitarDiaryManager.Instance().RegisterUser(emailInput.text, passwordInput.text, ageGroupDropdown.captionText.text.ToLower(), GetGenderStringSignUp(), (bool success, int statusCode) =>
            {
                if (success)
                {
                    TransitionToLoggedInStateUI();
                    errorMessage.color = Color.white;
                    errorMessage.gameObject.SetActive(false);

                    // create demographic
                    string gender = GetGenderStringSignUp();
                    MellevelAnalytics.Instance().MixpanelLogEvent(
                    "CreatedAccount",
                    new Dictionary<string, object>() { { "age", ageGroupDropdown.captionText.text }, { "gender", gender } }
                    );
                }
                else
                {
                    // A status equal to UNPROCESSABLE_ENTITY, compared as an int, gets the
                    // "already exists" message; every other failure gets the generic message.
                    if(statusCode == (int)BackendController.ServerResponse.UNPROCESSABLE_ENTITY)
                    {
                        errorMessage.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_ACCOUNTALREADYEXISTS", "ACCOUNT ALREADY EXISTS? CHECK EMAIL ADDRESS");
                    }
                    else
                    {
                        errorMessage.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_ACCOUNTCREATIONFAILED", "ACCOUNT CREATION FAILED. PLEASE TRY AGAIN LATER");
                    }
                    errorMessage.color = errorMessageColor;
                    errorMessage.gameObject.SetActive(true);
                    // The failure event is logged without properties.
                    MellevelAnalytics.Instance().MixpanelLogEvent("FailedToCreateAccount", null);
                }

                signupButton.naviInteractable = true;
            });
        }
    }

    /// <summary>
    /// Forgot password button tapped
    /// </summary>
    public void ForgotPasswordTapped()
    {
        // The prompt receives the message, confirm label, cancel label and placeholder, and then
        // calls ForgotPasswordAnswered with the user's choice and the entered text.
        InputPrompt.ShowInputPrompt(LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_PswdResetRequest", "Enter the email address of your account and we will send you a link to reset your password"),
                                    LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_SEND", "SEND"),
                                    LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_CANCEL", "CANCEL"),
                                    LocalizationFromScriptUtil.TryGetLocalizationForTerm("Placeholder_Enter email...", "Enter email..."),
                                    ForgotPasswordAnswered);
    }

    public void ForgotPasswordAnswered(bool answer, string email)
    {
        // Cancelling does nothing. The email is sent without the '@' check used elsewhere.
        if(answer)
        {
            BackendController.Instance().ForgotPassword(email, ForgotPasswordRequestComplete);
        }
    }

    public void ForgotPasswordRequestComplete(bool success, BackendController.ServerResponse response, string content)
    {
        if(success)
        {
            InformationPopup.ShowInformationPopup(LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_PswdReset", "Password reset email sent!"), null);
        }
        else
        {
            // Only TIMEOUT is reported as a connection problem; every other failure response shows
            // the account-not-found message.
            if(response == BackendController.ServerResponse.TIMEOUT)
            {
                InformationPopup.ShowInformationPopup(LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_NoInternet", "Please check your internet connection and try again."), null);
            }
            else
            {
                InformationPopup.ShowInformationPopup(LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_AccountNotFound", "No account found with the email address. Please check the address and try again"), null);
            }
        }
    }

	/// <summary>
	/// The user wants to change their account information
	/// </summary>
	public void SaveUserInfo()
    {
        // In the EDIT_ACCOUNT state validation only checks the email for an '@'.
        if (ValidateInputs())
        {
            saveButton.naviInteractable = false;
            errorMessageEditAccount.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_SAVINGACCOUNTINFO", "SAVING ACCOUNT INFO...");
            errorMessageEditAccount.color = Color.white;
            errorMessageEditAccount.gameObject.SetActive(true);

			// Sends the edited email, the lower-cased dropdown caption and the gender string in
			// the same forms RegisterUser receives at sign-up.
			GuitarDiaryManager.Instance().UpdateUser(emailInputEditAccount.text, ageGroupEditDropdown.captionText.text.ToLower(), GetGenderStringEditAccount(), (bool success, int statusCode) =>
            {
                if (success)
                {
                    TransitionToLoggedInStateUI();
                    errorMessageEditAccount.color = Color.white;
                    errorMessageEditAccount.gameObject.SetActive(false);
                }
                else
                {
                    // The status code is ignored, so every failed save shows this one message.
                    errorMessageEditAccount.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_ACCOUNTEDITFAILED", "ACCOUNT EDIT FAILED. PLEASE TRY AGAIN LATER");
                    errorMessageEditAccount.color = errorMessageColor;
                    errorMessageEditAccount.gameObject.SetActive(true);
                }

                saveButton.naviInteractable = true;
            });
        }
    }

    /// <summary>
    /// Validate all user inputs for the account UI
    /// </summary>
    bool ValidateInputs()
    {
        // Checks run in order and stop at the first failure, which sets the message and tints the
        // offending field's header. For example, an email of "a@b" with password "abc" passes the
        // email and non-empty checks, then fails the 6-character check, and the retyped password
        // is never compared.
        if(currentState == AccountState.SIGNUP)
        {
            // Email Check
            if (!emailInput.text.Contains("@"))
            {
                errorMessage.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_INVALIDEMAIL", "PLEASE ENTER A VALID EMAIL");
                errorMessage.color = errorMessageColor;
                emailHeader.color = errorMessageColor;
                errorMessage.gameObject.SetActive(true);
                return false;
            }
            // Each header is reset to white only after its own check passes, so a later failure
            // still clears highlights from earlier fixed mistakes.
            emailHeader.color = Color.white;

            // Password Check
            if (passwordInput.text.Length < 1)
            {
                errorMessage.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_NOPASSWORD", "PLEASE ENTER A PASSWORD");
                errorMessage.color = errorMessageColor;
                passwordHeader.color = errorMessageColor;
                errorMessage.gameObject.SetActive(true);
                return false;
            }
            // The empty check runs before the length check, so an empty password gets its own
            // message rather than the too-short one.
            passwordHeader.color = Color.white;

            // Password length check
            if(passwordInput.text.Length < 6)
            {
                errorMessage.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_PASSWORDTOOSHORT", "PASSWORD HAS TO BE AT LEAST 6 CHARACTERS");
                errorMessage.color = errorMessageColor;
                passwordHeader.color = errorMessageColor;
                errorMessage.gameObject.SetActive(true);
                return false;
            }
            passwordHeader.color = Color.white;

            // Retype password check
            if (passwordInput.text != retypePasswordInput.text)
            {
                errorMessage.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_PASSWORDSDONTMATCH", "PASSWORDS DO NOT MATCH");
                errorMessage.color = errorMessageColor;
                passwordHeader.color = errorMessageColor;
                retypePasswordHeader.color = errorMessageColor;
                errorMessage.gameObject.SetActive(true);
                return false;
            }
            // Both password headers are cleared together because a mismatch tints both.
            passwordHeader.color = Color.white;
            retypePasswordHeader.color = Color.white;
        }
        else if(currentState == AccountState.LOGIN)
        {
            // Email Check
            if (!emailInputLogin.text.Contains("@"))
            {
                errorMessageLogin.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_INVALIDEMAIL", "PLEASE ENTER A VALID EMAIL");
                errorMessageLogin.color = errorMessageColor;
                emailHeaderLogin.color = errorMessageColor;
                errorMessageLogin.gameObject.SetActive(true);
                return false;
            }
            // Only the email is validated for login; the password field is passed through as
            // typed.
            emailHeaderLogin.color = Color.white;
        }
        else if(currentState == AccountState.EDIT_ACCOUNT)
        {
            // Email Check
            if (!emailInputEditAccount.text.Contains("@"))
            {
                errorMessageEditAccount.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_INVALIDEMAIL", "PLEASE ENTER A VALID EMAIL");
                errorMessageEditAccount.color = errorMessageColor;
                emailHeaderEditAccount.color = errorMessageColor;
                errorMessageEditAccount.gameObject.SetActive(true);
                return false;
            }
            emailHeaderEditAccount.color = Color.white;
        }

        // Reached on success in the checked states and immediately in BASE or LOGGED_IN, which
        // have no checks.
        return true;
    }
    
}
