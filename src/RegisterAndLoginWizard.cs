/*
 * Runs the first-run account flow: a skill page, registration or login, with a password-reset
 * prompt. Start decides from the registration setting and the install age whether to show the
 * wizard at all, and EnableWizard opens it from the start screen or straight at the skill page.
 * The SetSkill, SetGender and SetAgeGroup handlers fill _userData before RegisterUser validates
 * the email and password and sends everything to GuitarDiaryManager. Backend callbacks re-enable
 * the controls disabled while waiting. DisableWizard resets every field and raises
 * onRALWizardComplete, and completion is kept in PlayerProfile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RegisterAndLoginWizard : MonoBehaviour
{
	private const string HasCompletedWizardKey = "completed_uke_ralwizard";
	[System.Serializable]
	public struct UserData {
		public string skillLevel;
		public string gender;
		public string ageGroup;

		public string email; 
		public string password; 
	};	

	public UnityEventWithBool onRALWizardComplete;
	public GameObject wizardBase;

	public Pagination pagination;

	[Header("Start Screen")]
	public GameObject startScreen;
	public AnimateScreenTransition startScreenTransition;

	[Header("Skill Page")]
	public GameObject skillPage;

	[Header("Register Page")]
	public GameObject registerPage;
	public InputField emailField;
	public InputField passwordField;
	public Selectable[] disableWhenWaitingForBackend;
	public Text alertText;
	public Text questionText;
	public AnimateScreenTransition registerScreenTransition;

	public string questionTextForNewUser;
	public string questionTextForOldUser;
	public string appstringsTextForNewUser;
	public string appstringsTextForOldUser;

	[Header("Login Page")]
	public GameObject loginPage;
	public InputField loginEmailField;
	public InputField loginPasswordField;
	public Text loginAlertText;
	public Selectable[] loginDisableWhenWaitingForBackend;
	public AnimateScreenTransition loginScreenTransition;

	private UserData _userData; 

	/// <summary>
	/// Decides whether cancelling animates back to the start screen or closes the wizard, and is
	/// passed to onRALWizardComplete.
	/// </summary>
	private bool _fromStartScreen;

	private EmailValidator emailValidator;

	private string[] _bannedPasswords;
	private Dictionary<int, string> registerUserResponses;

	public bool HasCompletedWizard
	{
		get
		{
			return PlayerProfile.GetBool(HasCompletedWizardKey, false);
		}
		private set
		{
			PlayerProfile.SetBool(HasCompletedWizardKey, value);
		}
	}

	public RegisterAndLoginWizard()
	{
		emailValidator = new EmailValidator();

		_bannedPasswords = new string[] {"password", "password1", "12345678", "11111111", "baseball", "football", "69696969", "superman"};

		// Code 0 is the generic message and also the fallback text for every other code.
		var registerUserResponses = new Dictionary<int, string>();
		registerUserResponses.Add(0, "Something went wrong. Please try again.");
		registerUserResponses.Add(422, "Account with that email already exists");
		this.registerUserResponses = registerUserResponses;
	}

	void Start()
	{
		if (!HasCompletedWizard)
		{
			if (AppSettings.Instance().registration == AppSettings.RegistrationType.Disabled || 
				AppSettings.Instance().registration == AppSettings.RegistrationType.FreeWithSkip)
			{
				HasCompletedWizard = true;
				return;
			}

			// A 1970 epoch date counts as unknown, and then the wizard is shown. A known install
			// more than 12 hours old, e.g. 13 hours, is marked complete without showing it.
			DateTime installDate = LegacySettings.GetInstallDate();
			if (installDate != new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))
			{
				if ((DateTime.Now - installDate).TotalHours > 12)
				{
					HasCompletedWizard = true;
					return;
				}
			}

			EnableWizard(true);
		}
	}

	public void EnableWizard(bool fromStartScreen)
	{
		// Android back is off while the wizard is open, and DisableWizard turns it back on.
		AnimateScreenTransition.AndroidBackEnabled = false;

		_fromStartScreen = fromStartScreen;

		wizardBase.SetActive(true);

		if (fromStartScreen)
		{
			if (string.IsNullOrEmpty(appstringsTextForNewUser))
			{
				// Turns a literal backslash-n in the serialized text into a line break; a
				// non-empty AppStrings key takes precedence over the serialized text.
				questionText.text = questionTextForNewUser.Replace("\\n", "\n");
			}
			else
			{
				questionText.text = AppStrings.StringForName(appstringsTextForNewUser);
			}

			startScreen.SetActive(true);
			pagination.gameObject.SetActive(false);
		}
		else
		{
			if (string.IsNullOrEmpty(appstringsTextForOldUser))
			{
				questionText.text = questionTextForOldUser;
			}
			else
			{
				questionText.text = AppStrings.StringForName(appstringsTextForOldUser);
			}

			skillPage.SetActive(true);
			pagination.gameObject.SetActive(true);
			
			pagination.MoveToPage(0);
		}
	}

	public void StartWizard()
	{
		startScreenTransition.toRect = skillPage.GetComponent<RectTransform>();
		startScreenTransition.Transition();

		pagination.gameObject.SetActive(true);
		pagination.MoveToPage(0);
	}

	public void GoToLogin(bool fromStartScreen)
	{
		_fromStartScreen = fromStartScreen;
		pagination.gameObject.SetActive(false);
		loginAlertText.text = string.Empty;

		if (!fromStartScreen)
		{
			wizardBase.SetActive(true);
			loginPage.SetActive(true);
		}
		else
		{
			startScreenTransition.toRect = loginPage.GetComponent<RectTransform>();
			startScreenTransition.Transition();
		}
	}

	public void Login()
	{
		// The request is sent first; the alert text and the disabled controls set below remain
		// until this callback resets them on either outcome.
		GuitarDiaryManager.Instance().LoginUserWithEmail(loginEmailField.text, loginPasswordField.text, delegate(bool success, int responseCode) {
			if (success)
			{
				DisableWizard();
				HasCompletedWizard = true;
			}
			else
			{
				loginAlertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_InvalidEmailOrPassword", "Please check your email and password");
			}

			foreach (Selectable selectable in loginDisableWhenWaitingForBackend)
			{
				selectable.interactable = true;
			}
		});

		loginAlertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_Login", "Logging in");

		foreach (Selectable selectable in loginDisableWhenWaitingForBackend)
		{
			selectable.interactable = false;
		}
	}

	public void CancelLogin()
	{
		if(_fromStartScreen)
		{
			loginScreenTransition.Transition();
		}
		else
		{
			DisableWizard();
		}
	}

	public void ForgotPasswordTapped()
	{
		InputPrompt.ShowInputPrompt(
			LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_PswdResetRequest", "Enter the email address of your account and we will send you a link to reset your password"),
			LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_SEND", "SEND"),
			LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_CANCEL", "CANCEL"),
			LocalizationFromScriptUtil.TryGetLocalizationForTerm("Placeholder_Enter email...", "Enter email..."),
			ForgotPasswordAnswered
		);
	}

	public void ForgotPasswordAnswered(bool answer, string email)
	{
		if (answer)
		{
			// Only a confirmed prompt sends a reset request.
			BackendController.Instance().ForgotPassword(email, ForgotPasswordRequestComplete);
		}
	}

	public void ForgotPasswordRequestComplete(bool success, BackendController.ServerResponse response, string content)
	{
		if (success)
		{
			InformationPopup.ShowInformationPopup(LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_PswdReset", "Password reset email sent!"));
		}
		else
		{
			// A timeout is reported as a connection problem; any other failure is reported as no
			// matching account.
			if (response == BackendController.ServerResponse.TIMEOUT)
			{
				InformationPopup.ShowInformationPopup(LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_NoInternet", "Please check your internet connection and try again."));
			}
			else
			{
				InformationPopup.ShowInformationPopup(LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_AccountNotFound", "No account found with the email address. Please check the address and try again"));
			}
		}
	}

	public void RegisterUser()
	{
		// The && short-circuits, so an invalid email stops the password check and its alert text
		// stays shown.
		if (SetEmail() && SetPassword())
		{
			GuitarDiaryManager.Instance().RegisterUser(_userData.email, _userData.password, _userData.ageGroup,
				_userData.gender, _userData.skillLevel, (bool success, int responseCode) =>
				{
					if(success)
					{
						DisableWizard();
						HasCompletedWizard = true;
					}
					else
					{
						// A known code looks up its own localized term, e.g.
						// "ServerResponseError_422"; an unknown code uses the term for code 0.
						if(registerUserResponses.ContainsKey(responseCode))
						{
							alertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm(
								"ServerResponseError_" + responseCode,
								registerUserResponses[0]);
						}
						else
						{
							alertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm(
								"ServerResponseError_0",
								registerUserResponses[0]);
						}
					}

					foreach (Selectable selectable in disableWhenWaitingForBackend)
					{
						selectable.interactable = true;
					}
				});

			alertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_Signing", "Signing up");

			foreach (Selectable selectable in disableWhenWaitingForBackend)
			{
				selectable.interactable = false;
			}
		}
	}

	public void RegisterUserRalleriaHack()
	{
		// Builds both the email and the password from the local time, with ':' and '/' replaced by
		// '.' and spaces by '_'.
		string nameOfUser = System.DateTime.Now.ToString();
		nameOfUser = nameOfUser.Replace(':', '.').Replace('/', '.').Replace(' ', '_');
		Debug.LogWarning("Registering generated user");

		GuitarDiaryManager.Instance().RegisterUser(nameOfUser+ 
			"@ralleria.example",
			nameOfUser, 
			_userData.ageGroup,
			_userData.gender, 
			_userData.skillLevel, (bool success, int responseCode) =>
			{
				if(success)
				{
					DisableWizard();
					HasCompletedWizard = true;
				}
				else
				{
					if(registerUserResponses.ContainsKey(responseCode))
					{
						alertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm(
							"ServerResponseError_" + responseCode,
							registerUserResponses[0]);
					}
					else
					{
						alertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm(
							"ServerResponseError_0",
							registerUserResponses[0]);
					}
				}

				foreach (Selectable selectable in disableWhenWaitingForBackend)
				{
					selectable.interactable = true;
				}
			});

		alertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_Signing", "Signing up");

		foreach (Selectable selectable in disableWhenWaitingForBackend)
		{
			selectable.interactable = false;
		}
	}

	public void CancelRegister()
	{
		if (_fromStartScreen)
		{
			registerScreenTransition.Transition();
			pagination.gameObject.SetActive(false);
		}
		else
		{
			DisableWizard();
		}

		alertText.text = string.Empty;
	}

	public bool SetEmail()
	{
		_userData.email = emailField.text;
		if (!emailValidator.IsValidEmail(_userData.email))
		{
			alertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_InvalidEmail", "Please check the email address");
			return false;
		}

		return true;
	}

	public bool SetPassword()
	{
		_userData.password = passwordField.text;

		if (_userData.password.Length < 8)
		{
			alertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_PswdTooShort", "Password must be at least 8 characters");
			return false;
		}

		for (int i = 0; i < _bannedPasswords.Length; i++)
		{
			// Compared in lower case, so "PASSWORD" is rejected like "password".
			if (_userData.password.ToLower() == _bannedPasswords[i])
			{
				alertText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_InvalidPassword", "Please select another password");
				return false;
			}
		}

		return true;
	}

	public void DisableWizard()
	{
		AnimateScreenTransition.AndroidBackEnabled = true;

		loginPage.SetActive(false);
		registerPage.SetActive(false);
		wizardBase.SetActive(false);

		pagination.MoveToPage(0);
		pagination.gameObject.SetActive(false);

		loginAlertText.text = string.Empty;
		alertText.text = string.Empty;

		emailField.text = string.Empty;
		passwordField.text = string.Empty;

		loginEmailField.text = string.Empty;
		loginPasswordField.text = string.Empty;

		// Listeners receive the origin flag, which is then reset for the next opening.
		onRALWizardComplete.Invoke(_fromStartScreen);
		_fromStartScreen = false;
	}

	public void SetSkill(string skillLevel)
	{
		_userData.skillLevel = skillLevel;
	}

	public void SetGender(string gender)
	{
		_userData.gender = gender;
	}

	public void SetAgeGroup(string ageGroup)
	{
		_userData.ageGroup = ageGroup;
	}
}
