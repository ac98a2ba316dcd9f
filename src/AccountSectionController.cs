/*
 * Switches the account section between a login/sign-up panel and a logged-in panel, according to
 * whether GuitarDiaryManager reports an email login, and rechecks this on every enable. Logout
 * raises onBeginLogout, shows a progress message and asks the manager to log out. The callback
 * either switches to the login panel and hides the message, or shows a failure message in the
 * error colour; it raises onEndLogout in both cases. ForgotPassword collects an email through an
 * input prompt, sends it to BackendController and reports one of three outcomes in an overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Events;

public class AccountSectionController : MonoBehaviour
{
    /// <summary>
    /// Only one of loginOrSignUpState and loggedInState is active after either Transition method
    /// runs; each method hides one panel and shows the other.
    /// </summary>
    [SerializeField]
    private GameObject loginOrSignUpState;
    [SerializeField]
    private GameObject loggedInState;

    /// <summary>
    /// The same text object carries both the in-progress and the failed logout message, so its
    /// colour has to be set every time its text changes.
    /// </summary>
    [SerializeField]
    private Text logoutMessageText;
    [SerializeField]
    private Color errorMessageColor;

    /// <summary>
    /// onBeginLogout fires before the logout request is sent. onEndLogout fires inside the logout
    /// callback, after either branch has updated the message, so listeners see the final message
    /// state.
    /// </summary>
    public UnityEvent onBeginLogout;
    public UnityEvent onEndLogout;

    private void OnEnable()
    {
        // Running the check on every enable makes the visible panel match the current login state,
        // even if that state changed while the section was hidden.
        OnLoginChanged();
    }

    /// <summary>
    /// Only an email login counts as logged in here; any other kind of login, or none, shows the
    /// login/sign-up panel.
    /// </summary>
    public void OnLoginChanged()
    {
        Debug.LogWarning("OnLoginChanged, isLoggedWithEmail: " + GuitarDiaryManager.Instance().IsLoggedInWithEmail());
        if (GuitarDiaryManager.Instance().IsLoggedInWithEmail())
        {
            TransitionToLoggedInState();
        }
        else
        {
            TransitionToLoginOrSignUpState();
        }
    }

    public void Logout()
    {
        onBeginLogout.Invoke();

        logoutMessageText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_LOGOUT", "LOGGING OUT...");
        // The colour is reset to white here because a previous failed attempt leaves the text in
        // errorMessageColor.
        logoutMessageText.color = Color.white;
        // The message is made visible before the request starts, so it shows while the manager is
        // working.
        logoutMessageText.gameObject.SetActive(true);
        GuitarDiaryManager.Instance().LogoutCurrentUser(delegate(bool success, int statusCode)
        {
            // On failure the logged-in panel is left showing, so the user stays where Logout can
            // be called again.
            if (success)
            {
                // The panel is switched before the message is hidden; the message is also reset to
                // white so it does not keep an error colour.
                TransitionToLoginOrSignUpState();
                logoutMessageText.color = Color.white;
                logoutMessageText.gameObject.SetActive(false);
            }
            else
            {
                // The failure text stays visible in errorMessageColor until the next Logout call
                // replaces it.
                logoutMessageText.text = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_LOGOUTFAILED", "LOGOUT FAILED. PLEASE TRY AGAIN LATER");
                logoutMessageText.color = errorMessageColor;
                logoutMessageText.gameObject.SetActive(true);
            }

            onEndLogout.Invoke();
        });
    }

    /// <summary>
    /// Hides one panel and then shows the other, so a single frame never has both panels active.
    /// </summary>
    public void TransitionToLoginOrSignUpState()
    {
        loggedInState.SetActive(false);
        loginOrSignUpState.SetActive(true);
    }

    public void TransitionToLoggedInState()
    {
        loginOrSignUpState.SetActive(false);
        loggedInState.SetActive(true);
    }

    /// <summary>
    /// Nothing happens when the prompt is cancelled. Any entered email is passed unchanged to
    /// BackendController.ForgotPassword, with no format check here.
    /// </summary>
    public void ForgotPassword()
    {
        string inputMessage = LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_PswdResetRequest", "Enter the email address of your account and we will send you a link to reset your password");
        InputPrompt.ShowInputPrompt(inputMessage,
                                    LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_SEND", "SEND"),
                                    LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_CANCEL", "CANCEL"),
                                    LocalizationFromScriptUtil.TryGetLocalizationForTerm("Placeholder_Enter email...", "Enter email..."),
                                    delegate(bool send, string email)
                                    {
                                        if (send)
                                        {
                                            BackendController.Instance().ForgotPassword(email, delegate(bool success, BackendController.ServerResponse response, string content)
                                            {
                                                // There are three outcomes: success shows the sent
                                                // popup, a TIMEOUT response shows the no-internet
                                                // popup, and every other failure response is
                                                // reported as account not found.
                                                if (success)
                                                {
                                                    // Each popup has its own id and only a message and
                                                    // an "OK" button; the button's callback just
                                                    // dismisses the overlay.
                                                    OverlayController.Instance.ShowOverlay(OverlayType.Standard,
                                                                                           "reset_password_sent_popup",
                                                                                           string.Empty,
                                                                                           LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_PswdReset", "Password reset email sent!"),
                                                                                           string.Empty,
                                                                                           "OK",
                                                                                           string.Empty,
                                                                                           false,
                                                                                           null,
                                                                                           null,
                                                                                           null,
                                                                                           delegate ()
                                                                                           {
                                                                                               OverlayController.Instance.Dismiss();
                                                                                           });
                                                }
                                                else if (response == BackendController.ServerResponse.TIMEOUT)
                                                {
                                                    OverlayController.Instance.ShowOverlay(OverlayType.Standard,
                                                                                           "reset_password_no_internet_popup",
                                                                                           string.Empty,
                                                                                           LocalizationFromScriptUtil.TryGetLocalizationForTerm("NoInternet", "Please check your internet connection and try again."),
                                                                                           string.Empty,
                                                                                           "OK",
                                                                                           string.Empty,
                                                                                           false,
                                                                                           null,
                                                                                           null,
                                                                                           null,
                                                                                           delegate ()
                                                                                           {
                                                                                               OverlayController.Instance.Dismiss();
                                                                                           });
                                                }
                                                else
                                                {
                                                    OverlayController.Instance.ShowOverlay(OverlayType.Standard,
                                                                                           "reset_password_account_not_found_popup",
                                                                                           string.Empty,
                                                                                           LocalizationFromScriptUtil.TryGetLocalizationForTerm("Account_AccountNotFound", "No account found with this email address. Please check the email address and try again."),
                                                                                           string.Empty,
                                                                                           "OK",
                                                                                           string.Empty,
                                                                                           false,
                                                                                           null,
                                                                                           null,
                                                                                           null,
                                                                                           delegate ()
                                                                                           {
                                                                                               OverlayController.Instance.Dismiss();
                                                                                           });
                                                }
                                            });
                                        }
                                    });
    }
}
