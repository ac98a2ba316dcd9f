/*
 * Opens the device mail client with a feedback message to the support address, prefilled with
 * product, version, OS, device, locale and access details.
 */
using UnityEngine;

public class EmailBehaviour : MonoBehaviour {
    static string Platform {
        get {
            // Always reports Android, whatever platform is running.
            return "Android";
        }
    }
    static string Locale {
        get {
            return SongCatalog.Locale;
        }
    }
    static string Access {
        get {
            // Premium users on a free trial report "trial", other premium users "true", and
            // everyone else "false".
            return PlayerProfile.isPremium ? (AccessManager.IsOnFreeTrial ? "trial" : "true") : "false";
        }
    }

    public void ComposeFeedbackEmail() {
        var email = AppSettings.supportEmail;
        var product = AppSettings.Instance().productName;
        var subject = product + " " + Platform + " Feedback";
        var dashed = "----------------------------------------------------------------";
        var message = "We really appreciate your feedback! please write it above.\n\nThanks!";
        var info = "app: " + product +
                   ", version: " + AppSettings.version +
                   ", OS: " + SystemInfo.operatingSystem +
                   ", device: " + SystemInfo.deviceModel +
                   ", locale: " + Locale +
                   ", access: " + Access +
                   "\n";
        var body = "\n\n" + dashed + "\n" + message + "\n\n" + info + "\n";
        Application.OpenURL("mailto:" + email + "?subject=" + EscapeURL(subject) + "&body=" + EscapeURL(body));
    }

    static string EscapeURL(string url) {
        // Mailto links do not decode '+' as a space, so each '+' is rewritten as %20; a literal
        // '+' has already been escaped as %2B.
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
