/*
 * Opens the mail client with a prefilled mailto link addressed to the support address from
 * AppSettings. The link carries a feedback subject and a body that embeds the app version, device
 * model and operating system. Start must run first, because it reads the address and product name
 * that both send methods use.
 */
using UnityEngine;
using UnityEngine.UI;


[System.Obsolete("There's not a single agreeable line of code in this script. Replace with Email script", false)]
public class OpenEmailOnClick : MonoBehaviour {

	private string m_email;
	private string m_appName;
	/// <summary>
	/// A fixed label that appears in the subject and body whatever platform runs the app.
	/// </summary>
	private string m_device = "Android";
		
	// Use this for initialization
	void Start () {
		m_email = AppSettings.supportEmail;

		m_appName = (AppSettings.Instance().productName);
	}
	
	void OnClick () {
		string subject = m_appName + " " + m_device + " Feedback";
		
		string body = "Feedback " +  m_appName + "\n" + 
			"(App version: " + AppSettings.version + 
			" " + m_device + " device " + SystemInfo.deviceModel + ", " + SystemInfo.operatingSystem + ")\n"+ 
			"\n" + 
			"We REALLY appreciate your feedback, please write it below:\n"+ 
			"\n"+ 
			"\n"+
			"Thanks!";
		
		// Escape email, subject, and body
		string email = EscapeURL(m_email);
		subject = EscapeURL(subject);
		body = EscapeURL(body);
		
		// Each part is escaped on its own, so only the ?, & and = added here act as mailto
		// delimiters.
		Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
	}

	public void OpenGivenEmail()
	{
		string subject = m_appName + " " + m_device + " Feedback";
		
		string body = "Feedback " +  m_appName + "\n" + 
			"(App version: " + AppSettings.version + 
			" " + m_device + " device " + SystemInfo.deviceModel + ", " + SystemInfo.operatingSystem + ")\n" +
			"\n" + 
			"We REALLY appreciate your feedback, please write it below:\n" + 
			"\n" + 
			"\n" +
			"Thanks!";
		
		// Escape email, subject, and body
		string email = EscapeURL(m_email);
		subject = EscapeURL(subject);
		body = EscapeURL(body);
		
		Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
	}
	
	private string EscapeURL (string url)
	{
		// Convert spaces to %20 instead of +, which WWW.EscapeURL does for some reason
		return WWW.EscapeURL (url).Replace("+", "%20");
	}
}
