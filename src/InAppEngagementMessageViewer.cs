/*
 * Fetches promotional messages from the backend and picks the first one that is live, approved,
 * aimed at the user's code issuer and profile, and not yet seen too often. It then loads that
 * message's image and shows it in a panel. PlayerPrefs holds per-message view counts plus the
 * times of the last fetch and the last shown message, which limit fetching to once an hour and
 * showing to once a day. UserAction reports the user's choice for the message last shown and can
 * retire it for good.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class EngagementView
{
    // This works as both viewedAt and clickedCTAThreeCTAat
    public double timestamp;
    public string userAction;
}

/// <summary>
/// Class mirrors actual FC message for frotnend simplicity
/// </summary>
[System.Serializable]
public class InAppEngagementMessageFC
{
    public string title;
    public string message;
    public string ctaLink;

    public string ctaLinkText;
    /// <summary>
    /// Start and end bound the window in which a message may show; both are compared with the
    /// current time through TimeUtils.
    /// </summary>
    public double startTimestamp;

    public double endTimestamp;
    public string platforms;
    public string imageLink;
    public string codeIssuer;
    public string gender;
    public string ageGroup;
    public string reportedLevel;
    public string favoriteGenre;
    public bool approved;
    public string id;
    public string guitarMake;
    public string guitarModel;
    public bool onlyCodeUsers;

    /// <summary>
    /// JsonUtility fills public fields whose names match JSON keys; absent keys leave defaults such
    /// as null strings, false and zero.
    /// </summary>
    public static InAppEngagementMessageFC CreateFromJson(string json)
    {
        InAppEngagementMessageFC msg = JsonUtility.FromJson<InAppEngagementMessageFC>(json);
        return msg;
    }
}

public class InAppEngagementMessageViewer : MonoBehaviour
{
    /// <summary>
    /// Static, so clearing it stops every viewer from checking for the rest of the process.
    /// </summary>
    public static bool ShowInAppMessagesOnThisSession = true;

    public GameObject message;
    public Text titleText;
    public Text messageText;
    public Text ctaButtonText;
    public Image image;
    public Image borderImage;
    public Image blurTint;
    public OpenUrlOnClick ctaButton;

    private string openedMessageId;

    /// <summary>
    /// inappKeyBase plus a message id stores that message's view count; seenMessageKey stores when
    /// any message was last shown; checkedMessagesKey stores when messages were last fetched.
    /// </summary>
    string inappKeyBase = "seen_inappmessage_";
    string seenMessageKey = "time_seen_a_inappmessage";
    string checkedMessagesKey = "checked_inappmessages_timestamp";
    int timesToShowSameMessage = 2;

    /// <summary>
    /// These TimeSpan arguments are days, hours, minutes and seconds, giving one day between shown
    /// messages and one hour between fetches.
    /// </summary>
    TimeSpan minimumTimeBetweenMessages = new TimeSpan(1, 0, 0, 0);
    TimeSpan minimumTimeBetweenCheckingMessages = new TimeSpan(0, 1, 0, 0);

    public string GetPrefsKeyForMessage(string messageId)
    {
        return inappKeyBase + messageId;
    }

    public void CheckInAppMessagesWithDelay(float delayInSeconds)
    {
        // Invoke calls by method name after a delay in scaled time, so CheckInAppMessages must
        // keep its name.
        Invoke("CheckInAppMessages",delayInSeconds);
    }

    public void CheckInAppMessages ()
    {
        if (!ShowInAppMessagesOnThisSession)
{
            return;
}
        string prevSeenTimestampString = PlayerPrefs.GetString(seenMessageKey,"");

        if(prevSeenTimestampString != "")
        {
            DateTime prevSeenTimestamp = TimeUtils.StringTimestampToDateTime(prevSeenTimestampString);
            TimeSpan difference = DateTime.Now - prevSeenTimestamp;
            //Has it been less than a day?
            if(difference < minimumTimeBetweenMessages)
            {
                //Give up
                return;
            }
        }

        //Check if we have checked in-app messages in the last hour
        string checkedMessageTimestampString = PlayerPrefs.GetString(checkedMessagesKey, "");
        if (checkedMessageTimestampString != "")
        {
            DateTime checkedMessageTimestamp = TimeUtils.StringTimestampToDateTime(checkedMessageTimestampString);
            TimeSpan difference = DateTime.Now - checkedMessageTimestamp;
            //Has it been less than an hour?
            if (difference < minimumTimeBetweenCheckingMessages)
            {
                //Give up
                return;
            }
        }
        
        // Stamped before the request, so a failed or empty fetch still blocks another fetch for an
        // hour.
        PlayerPrefs.SetString(checkedMessagesKey, TimeUtils.DateTimeToUnixTimestampString(DateTime.Now));

        BackendController.Instance().GetInAppEngagementMessages((bool success, BackendController.ServerResponse response, InAppEngagementMessageFC[] returnObject) => {
            if (success)
            {
                if(returnObject != null && returnObject.Length > 0)
                {
                    InAppEngagementMessageFC messageObject = null;
                    // Array order decides priority: the first message inside its time window that
                    // passes ShouldShowMessage wins, and the rest are ignored.
                    for (int i = 0; i < returnObject.Length; i++)
                    {
                        //Apply message logic
                        if (TimeUtils.IsEarlierThanNow(returnObject[i].startTimestamp)
                            && TimeUtils.IsLaterThanNow(returnObject[i].endTimestamp)
                            && ShouldShowMessage(returnObject[i]))
                        {
                            messageObject = returnObject[i];
                            break;
                        }
                    }

                    if (messageObject != null)
                    {
                        // Nothing is shown unless the image loads; the border takes the image's
                        // average colour, and the tint reuses that colour at alpha 0.2.
                        BackendController.Instance().LoadBackendImageFor("mellevel.iam-message",messageObject.imageLink, (bool success2, BackendController.ServerResponse response2, Texture2D returnObject2) => {
                            if (success2)
                            {
                                Sprite spr = Sprite.Create(returnObject2, new Rect(0, 0, returnObject2.width, returnObject2.height), new Vector2(.5f, .5f));
                                borderImage.color = Texture2DUtils.GetAverageColorWithPrincipalBias(returnObject2);
                                Color borderColor = borderImage.color;
                                borderColor.a = 0.2f;
                                blurTint.color = borderColor;
                                ShowInAppEngagementMessage(messageObject, spr);

                            }
                        });

                    }
                }
            }
        });
    }

    /// <summary>
    /// An empty criterion places no limit, and every criterion must pass. Age group, reported level
    /// and favourite genre match by substring, so a message value "A;B" accepts a user value "B",
    /// and an empty user value matches any message value. Gender, guitar make and guitar model must
    /// be exactly equal.
    /// </summary>
    bool CorrectSegment(InAppEngagementMessageFC message)
    {
        bool correctAgeGroup = true;
        if (!string.IsNullOrEmpty(message.ageGroup))
        {
            correctAgeGroup = message.ageGroup.Contains(GuitarDiaryManager.Instance().GetAgeGroup());
        }

        bool correctGender = true;
        if (!string.IsNullOrEmpty(message.gender))
        {
            correctGender = GuitarDiaryManager.Instance().GetGender() ==  message.gender;
        }

        bool correctReportedLevel = true;
        if (!string.IsNullOrEmpty(message.reportedLevel))
        {
            correctReportedLevel = message.reportedLevel.Contains(GuitarDiaryManager.Instance().GetReportedLevel()) ;
        }

        bool correctFavoriteGenre = true;
        if (!string.IsNullOrEmpty(message.favoriteGenre))
        {
            correctFavoriteGenre = message.favoriteGenre.Contains( GuitarDiaryManager.Instance().GetFavoriteGenre());
        }

        bool correctGuitarMake = true;
        if (!string.IsNullOrEmpty(message.guitarMake))
        {
            correctGuitarMake = GuitarDiaryManager.Instance().GetGuitarMake() == message.guitarMake;
        }

        bool correctGuitarModel = true;
        if (!string.IsNullOrEmpty(message.guitarModel))
        {
            correctGuitarModel = GuitarDiaryManager.Instance().GetGuitarModel() == message.guitarModel;
        }

        return correctAgeGroup&&
            correctGender&&
            correctReportedLevel&&
            correctFavoriteGenre&&
            correctGuitarMake&&
            correctGuitarModel;
    }

    /// <summary>
    /// Unapproved messages are rejected first. Only a message with a code issuer can pass: with
    /// onlyCodeUsers the user's issuer must equal it, otherwise the user must not be a branded code
    /// user, and a message without an issuer never shows. A view count at or above
    /// timesToShowSameMessage then rejects it, and finally the segment must match.
    /// </summary>
    bool ShouldShowMessage(InAppEngagementMessageFC message)
    {
        bool shouldShowMessage = false;
        if (message.approved == false)
        {
            return shouldShowMessage;
        }
        if (string.IsNullOrEmpty(message.codeIssuer) == false)
        {
            if (message.onlyCodeUsers)
            {
                if (GuitarCodeManager.GuitarCodeIssuer == message.codeIssuer)
                {
                    shouldShowMessage = true;
                }
            }
            else
            {
                if (GuitarCodeManager.IsBrandedCodeUser == false)
                {
                    shouldShowMessage = true;
                }
            }
        }

        //Check if it has been shown already
        if (PlayerPrefs.GetInt(GetPrefsKeyForMessage(message.id), 0) >= timesToShowSameMessage)
        {
            shouldShowMessage = false;
        }
        
        return shouldShowMessage && CorrectSegment(message);
    }

    /// <summary>
    /// Counts this view and stamps the shown time, so a message appears at most twice and
    /// CheckInAppMessages shows nothing else for a day.
    /// </summary>
    public void ShowInAppEngagementMessage(InAppEngagementMessageFC iapMessage, Sprite imageSprite)
    {
        message.SetActive(true);
        openedMessageId = iapMessage.id;

        //Fill up message elements
        titleText.text = iapMessage.title;
        messageText.text = iapMessage.message;
        ctaButtonText.text = iapMessage.ctaLinkText;
        image.sprite = imageSprite;
        ctaButton.urlIos = iapMessage.ctaLink;
        ctaButton.urlAndroid = iapMessage.ctaLink;


        //Update Prefs Key
        int seenMessageTimes = PlayerPrefs.GetInt(GetPrefsKeyForMessage(iapMessage.id), 0);
        PlayerPrefs.SetInt(GetPrefsKeyForMessage(iapMessage.id), seenMessageTimes + 1);
        PlayerPrefs.SetString(seenMessageKey, TimeUtils.DateTimeToUnixTimestampString(DateTime.Now));

    }

    /// <summary>
    /// A positive action sets the view count to the cap so the message never shows again. Either
    /// way, an impression with "ctaLink" or "cancel" is sent for the last shown message, and the
    /// reply is ignored.
    /// </summary>
    public void UserAction(bool positiveAction)
    {
        string action = positiveAction ? "ctaLink" : "cancel";
        if (positiveAction)
        {
            PlayerPrefs.SetInt(GetPrefsKeyForMessage(openedMessageId), timesToShowSameMessage);
        }

        BackendController.Instance().PostInAppMessageImpression(openedMessageId,action, (bool success, BackendController.ServerResponse response, string returnObject) => {
        });
    }

    public void HideInAppEngagementMessage()
    {
        message.SetActive(false);
    }
}
