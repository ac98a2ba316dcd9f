/*
 * Wraps the backend's REST calls for login, logout, password reset, account changes, per-user
 * data, song plays, in-app messages and image downloads behind one lazily created instance. Each
 * public method builds a JSON body or query string and hands it to BackendWebRequest along with a
 * callback. That callback maps the HTTP status through GetResponseCode and reports a success flag,
 * the status and any parsed payload to the caller's OnRequestComplete delegate. Calls that act for
 * the signed-in user first check UserManager.IsLoggedIn and then pass UserManager.userBackendToken
 * as the access_token query parameter. Login itself only returns the token, so it must be stored
 * in UserManager before those calls do anything.
 */
using UnityEngine;
using UnityEngine.Networking;
using JsonOrg;
using System;

public class BackendController {
	/// <summary>
	/// Each member's value equals its HTTP status code, so GetResponseCode can cast the numeric
	/// code directly. A code not listed here, such as 409, still casts to an unnamed value; it
	/// matches no success check, so callers report it as a failure.
	/// </summary>
	public enum ServerResponse {
		OK = 200,
		CREATED = 201,
		ACCEPTED = 202,
		NO_CONTENT = 204,

		BAD_REQUEST = 400,
		UNAUTHORIZED = 401,
		FORBIDDEN = 403,
		NOT_FOUND = 404,
		UNPROCESSABLE_ENTITY = 422,

		INTERNAL_ERROR = 500,
		SERVER_OVERLOADED = 502,
		TIMEOUT = 503,
		NO_CONNECTION = 504
	}

	/// <summary>
	/// success is true only for the statuses each method accepts. On failure, returnObject is null
	/// or an empty string, depending on the method.
	/// </summary>
	public delegate void OnRequestComplete<T>( bool success, ServerResponse response, T returnObject );

	/// <summary>
	/// Holds the single instance; Instance sets it on its first call.
	/// </summary>
	static BackendController _controller;
	private BackendController() {}

	/// <summary>
	/// Creates the instance on the first call and returns that same object afterwards; the private
	/// constructor stops any other code from creating one.
	/// </summary>
	public static BackendController Instance()
	{
		if( _controller == null )
			_controller = new BackendController();

		return _controller;
	}

    /// <summary>
    /// On a 200 reply, JsonUtility deserializes the body into an AccessToken; any other status
    /// yields a null token. The token is passed to the callback and not stored here.
    /// </summary>
    public void Login(string email, string password, OnRequestComplete<AccessToken> loginRequestComplete)
	{		
		// Both values are escaped so that a quote or backslash cannot end the JSON string early;
		// for example, the password a"b is sent as "a\"b".
		string json = "{\"email\":\"" + EscapeJsonString(email) + "\",\"password\":\"" + EscapeJsonString(password) + "\"}";

		BackendWebRequest.Instance().POST(AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/login", null, json,
			( UnityWebRequest webReq ) => 
			{
                ServerResponse response = GetResponseCode(webReq);

                if (response == ServerResponse.OK)
				{
                    AccessToken token = JsonUtility.FromJson<AccessToken>(webReq.downloadHandler.text);

                    loginRequestComplete(true, response, token);
				}
				else
				{
                    loginRequestComplete(false, response, null);
				}
			}
		);
	}

    public void Logout( OnRequestComplete<string> logoutComplete )
	{
        // When no one is logged in, the method reports success with NO_CONTENT and sends nothing,
        // so callers can treat an already logged-out state as done.
        if (!UserManager.IsLoggedIn)
        {
            logoutComplete.Invoke(true, ServerResponse.NO_CONTENT, string.Empty);
            return;
        }

        // The current token is sent twice: as sid in the body and as access_token in the query
        // string.
        string json = "{\"sid\":\"" + UserManager.userBackendToken + "\"}";

        BackendWebRequest.Instance().POST(AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/logout?access_token=" + UserManager.userBackendToken, null, json,
			( UnityWebRequest webReq ) => 
			{
                ServerResponse response = GetResponseCode(webReq);

                // Only 204 counts as success here; a 200 reply is reported as a failure.
                if (response == ServerResponse.NO_CONTENT)
				{
					logoutComplete( true, response, string.Empty );
				}
				else
				{
					logoutComplete( false, response, string.Empty );
				}
			}
		);
	}

	public void ForgotPassword( string email, OnRequestComplete<string> requestComplete )
	{
        string json = "{\"email\":\"" + EscapeJsonString(email) + "\"}";

        BackendWebRequest.Instance().POST(AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/reset", null, json,
            ( UnityWebRequest webReq ) => 
            {
                ServerResponse response = GetResponseCode(webReq);

                // A reset request counts as successful on 200, 202 or 204; every other status
                // fails.
                if (response == ServerResponse.OK || response == ServerResponse.ACCEPTED || response == ServerResponse.NO_CONTENT)
                {
                    requestComplete(true, response, string.Empty);
                }
                else
                {
                    requestComplete(false, response, string.Empty);
                }
            }
        );
	}

	/// <summary>
	/// There is no login check, because the request is authorised with the app token from
	/// AppSettings rather than a user token. On 200, the "id" field of the reply is returned.
	/// </summary>
	public void CreateFCUser( string password, string email, OnRequestComplete<string> requestComplete )
    {
        string json = "{\"password\":\"" + EscapeJsonString(password) + "\",\"email\":\"" + EscapeJsonString(email) + "\"}";
        
        BackendWebRequest.Instance().POST(AppSettings.Instance().guitarDataBackendUrl + "/FCUsers?access_token=" + AppSettings.Instance().guitarDataBackendAppToken, null, json,
            (UnityWebRequest webReq) =>
            {
                ServerResponse response = GetResponseCode(webReq);
                if (response == ServerResponse.OK)
                {
                    JsonObject jsonObj = new JsonObject(webReq.downloadHandler.text);
					string userId = jsonObj.GetString("id");

                    requestComplete(true, response, userId);
                }
                else
                {
                    requestComplete(false, response, string.Empty);
                }
            }
        );
    }

	public void UpdateFCUser( string password, string email, OnRequestComplete<string> requestComplete )
	{
		string json;
		
		// A null or empty password leaves the password field out of the body, so only the email is
		// sent for update.
		if (String.IsNullOrEmpty(password))
		{
			json = "{\"email\":\"" + EscapeJsonString(email) + "\"}";
		}
		else
		{
			json = "{\"password\":\"" + EscapeJsonString(password) + "\",\"email\":\"" + EscapeJsonString(email) + "\"}";
		}
		
		// The JSON is built before this check, but nothing is sent while logged out; the caller
		// gets FORBIDDEN instead.
		if (!UserManager.IsLoggedIn)
        {
            requestComplete.Invoke(false, ServerResponse.FORBIDDEN, string.Empty);
            return;
        }

        BackendWebRequest.Instance().PUT(AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me?access_token=" + UserManager.userBackendToken, null, json,
			( UnityWebRequest webReq ) => 
			{
                ServerResponse response = GetResponseCode(webReq);
                if( response == ServerResponse.OK)
				{
					requestComplete( true, response, string.Empty );
				}
				else
				{
					requestComplete( false, response, string.Empty );
				}
			}
		);
	}

    public void ReportSongPlay( ISongPlay songPlay )
    {
		// Returns silently while logged out, because there is no callback to tell.
		if (!UserManager.IsLoggedIn)
			return;
		
		string uri = AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData/songPlays?access_token=" + UserManager.userBackendToken; 
		SongPlay songPlayFC = (SongPlay)songPlay;
		
		// The callback ignores the reply, so a failed report goes unnoticed by the caller.
		BackendWebRequest.Instance().POST(uri, null, JsonUtility.ToJson(songPlay),
			( UnityWebRequest webReq ) =>
			{
				// no resulting object for now
				return;
			}
		);
    }

    /// <summary>
    /// While logged out, this reports FORBIDDEN with a null array. On 200, the body is read as a
    /// JSON array of SongPlay, and the SongPlay[] is returned through its ISongPlay[] type.
    /// </summary>
    public void GetSongPlays(OnRequestComplete<ISongPlay[]> requestComplete)
    {
        if(!UserManager.IsLoggedIn)
        {
            requestComplete(false, ServerResponse.FORBIDDEN, null);
            return;
        }

        string uri = AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData/songPlays?access_token=" + UserManager.userBackendToken;
        BackendWebRequest.Instance().GET(uri, null, ( UnityWebRequest webReq ) => 
        {
            ServerResponse response = GetResponseCode(webReq);
            if( response == ServerResponse.OK)
            {
                // LocalData.ReadJsonArray turns the top-level array in the reply into typed
                // objects.
                ISongPlay[] songPlays = LocalData.ReadJsonArray<SongPlay>( webReq.downloadHandler.text );

                requestComplete( true, response, songPlays );
            }
            else
            {
                requestComplete( false, response, null );
            }
        });
    }

    /// <summary>
    /// On 200, the body is deserialized as the concrete FCUserData and returned through IUserData;
    /// other statuses give null.
    /// </summary>
    public void GetUserData(OnRequestComplete<IUserData> requestComplete)
    {
		if (!UserManager.IsLoggedIn)
        {
            requestComplete(false, ServerResponse.FORBIDDEN, null);
            return;
        }
        
        string uri = AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData?access_token=" + UserManager.userBackendToken;

        BackendWebRequest.Instance().GET(uri, null, 
            ( UnityWebRequest webReq ) => 
            {
                ServerResponse response = GetResponseCode(webReq);
                if( response == ServerResponse.OK)
                {
                    IUserData userData = JsonUtility.FromJson<FCUserData>( webReq.downloadHandler.text );

                    requestComplete( true, response, userData );
                }
                else
                {
                    requestComplete( false, response, null );
                }
            }
        );
    }

    /// <summary>
    /// Requires login, then POSTs the user data and returns the "id" field of a 200 reply.
    /// </summary>
    public void CreateUserData( IUserData userData, OnRequestComplete<string> requestComplete )
    {
		if (!UserManager.IsLoggedIn)
        {
            requestComplete.Invoke(false, ServerResponse.FORBIDDEN, string.Empty);
            return;
        }

        string uri = AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData?access_token=" + UserManager.userBackendToken;
        // The cast to the concrete FCUserData gives JsonUtility a concrete type whose fields it
        // serializes.
        FCUserData userDataFC = (FCUserData)userData;

        BackendWebRequest.Instance().POST(uri, null, JsonUtility.ToJson(userDataFC),
            ( UnityWebRequest webReq ) =>
            {
                ServerResponse response = GetResponseCode(webReq);
                if (response == ServerResponse.OK)
                {
                    JsonObject jsonObj = new JsonObject(webReq.downloadHandler.text);
                    string userDataId = jsonObj.GetString("id");

                    requestComplete( true, response, userDataId );
                }
                else
                {
                    requestComplete( false, response, string.Empty );
                }
            }
        );
    }

    /// <summary>
    /// Uses the same address as CreateUserData, but with PUT, and also returns the "id" from the
    /// reply.
    /// </summary>
    public void UpdateUserData( IUserData userData, OnRequestComplete<string> requestComplete )
    {
		if (!UserManager.IsLoggedIn)
        {
            requestComplete.Invoke(false, ServerResponse.FORBIDDEN, string.Empty);
            return;
        }

        string uri = AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData?access_token=" + UserManager.userBackendToken;
        FCUserData userDataFC = (FCUserData)userData;

        BackendWebRequest.Instance().PUT(uri, null, JsonUtility.ToJson(userDataFC),
            ( UnityWebRequest webReq ) =>
            {
                ServerResponse response = GetResponseCode(webReq);
                if (response == ServerResponse.OK)
                {
                    JsonObject jsonObj = new JsonObject(webReq.downloadHandler.text);
                    string userDataId = jsonObj.GetString("id");

                    requestComplete( true, response, userDataId );
                }
                else
                {
                    requestComplete( false, response, string.Empty );
                }
            }
        );
    }

    public void GetInAppEngagementMessages( OnRequestComplete<InAppEngagementMessageFC[]> requestComplete )
	{
        if (!UserManager.IsLoggedIn)
        {
            Debug.Log( "Not logged in" );
            requestComplete(false, ServerResponse.FORBIDDEN, null);
            return;
        }

        // The current local time is converted by TimeUtils. InvariantCulture keeps "." as the
        // decimal separator, so the query reads 1700000000.5 and never 1700000000,5.
        double timeStamp = TimeUtils.DateTimeToUnixTimeStamp(DateTime.Now);
        string timeStampText = timeStamp.ToString(System.Globalization.CultureInfo.InvariantCulture);
        
        // The filter asks only for messages whose startTimestamp is before now and whose
        // endTimestamp is after now; the same timeStampText is used for both bounds.
        BackendWebRequest.Instance().GET(AppSettings.Instance().guitarDataBackendUrl + "/InAppEngagementMessageFCs?filter[where][and][0][startTimestamp][lt]=" + 
                                        timeStampText + "&filter[where][and][0][endTimestamp][gt]=" + timeStampText + "&access_token=" + UserManager.userBackendToken, null, 
			( UnityWebRequest webReq ) => 
			{
                ServerResponse response = GetResponseCode(webReq);
                if( response == ServerResponse.OK)
				{
                    // An OK reply is read as a JSON array of InAppEngagementMessageFC.
                    InAppEngagementMessageFC[] engagementMessageFC = LocalData.ReadJsonArray<InAppEngagementMessageFC>( webReq.downloadHandler.text );
                    requestComplete( true, response, engagementMessageFC );
                }
				else
				{
                    requestComplete( false, response, null );
                }
			}
        );
    }

    /// <summary>
    /// Records the user's action on one message by POSTing an EngagementView under that message's
    /// id. Only 200 counts as success, and the payload is null either way.
    /// </summary>
    public void PostInAppMessageImpression( string messageId, string userAction, OnRequestComplete<string> requestComplete )
    {
        if (!UserManager.IsLoggedIn)
        {
            requestComplete(false, ServerResponse.FORBIDDEN, null);
            return;
        }
        
        // Only userAction is set before serialization; any other fields go out with their default
        // values.
        EngagementView engagementView = new EngagementView();
        engagementView.userAction = userAction;

        BackendWebRequest.Instance().POST(AppSettings.Instance().guitarDataBackendUrl + "/InAppEngagementMessageFCs/" + messageId + "/engagementViews?access_token=" + UserManager.userBackendToken, null, JsonUtility.ToJson(engagementView),
			( UnityWebRequest webReq ) => 
			{
                ServerResponse response = GetResponseCode(webReq);
                if( response == ServerResponse.OK)
				{
					requestComplete( true, response, null );
				}
				else
				{
					requestComplete( false, response, null );
				}
			}
        );
    }

    public void LoadBackendImageFor(string container, string imageName, OnRequestComplete<Texture2D> requestComplete)
	{
        if (!UserManager.IsLoggedIn)
        {
            requestComplete(false, ServerResponse.FORBIDDEN, null);
            return;
        }
        
        // The container and image name become path segments of the download address; the login
        // token goes in the query string.
        BackendWebRequest.Instance().GET(AppSettings.Instance().guitarDataBackendUrl + "/containers/" + container + "/download/" + imageName + "?access_token=" + UserManager.userBackendToken, null, 
			( UnityWebRequest webReq ) => 
			{
                ServerResponse response = GetResponseCode(webReq);
                if( response == ServerResponse.OK)
				{
					// The 2x2 size is only a starting point; LoadImage replaces the texture's size
					// and pixels with those of the decoded image bytes.
					Texture2D texture = new Texture2D(2, 2);
					texture.LoadImage(webReq.downloadHandler.data);

					requestComplete(true, response, texture);
				}
				else
				{
					requestComplete(false, response, null);
				}
			}
        );
    }
	
	private static string EscapeJsonString(string value)
	{
		if (value == null)
			return string.Empty;

		System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
		foreach (char c in value)
		{
			switch (c)
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < 0x20)
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Casts UnityWebRequest.responseCode straight to the enum; for example, 404 becomes NOT_FOUND
	/// and 201 becomes CREATED.
	/// </summary>
	public static ServerResponse GetResponseCode(UnityWebRequest request)
	{
		return (ServerResponse)request.responseCode;
    }
}
