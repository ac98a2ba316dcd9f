/*
 * Sends the same kinds of account, user-data and song-play calls as BackendController, plus skill
 * progress, daily progress and ukulele-side user data, through BackendRequest with WWW callbacks.
 * It does no login checks: every user call reads the static AppSettings.guitarDataBackendUserToken
 * and sends it as access_token. Each callback turns the WWW result into a status with
 * GetResponseCode, which parses the STATUS response header through ParseResponseCode. It then
 * hands the caller a success flag, that status and a parsed object, an id or the raw reply text.
 * Several methods also log the reply body when they fail.
 */
using UnityEngine;
using JsonOrg;
using System;

/// <summary>
/// A single shared object, created on demand by Instance and reached only through it.
/// </summary>
public class BackendManager
{
    static BackendManager _manager;
    private BackendManager() {}

    public static BackendManager Instance()
    {
        if( _manager == null )
            _manager = new BackendManager();

        return _manager;
    }

    /// <summary>
    /// A separate enum from BackendController.ServerResponse with the same values; the two types
    /// cannot be swapped without a cast.
    /// </summary>
    public enum ServerResponse
    {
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

    public delegate void OnRequestComplete<T>( bool success, ServerResponse response, T returnObject );

    /// <summary>
    /// Sends the escaped credentials; on 200, the reply text is parsed into an AccessToken, and
    /// otherwise the token is null.
    /// </summary>
    public void DoLoginWithEmail( string email, string password, OnRequestComplete<AccessToken> loginRequestComplete )
    {
        string json = "{\"email\":\"" + EscapeJsonString(email) + "\",\"password\":\"" + EscapeJsonString(password) + "\"}";

        BackendRequest.Instance().POST(
            AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/login",
            null, json,
			( WWW www ) => 
			{
                ServerResponse response = GetResponseCode(www);
                if (response == ServerResponse.OK)
				{
                    AccessToken token = JsonUtility.FromJson<AccessToken>(www.text);
                    loginRequestComplete(true, response, token);
				}
				else
				{
					loginRequestComplete(false, response, null);
				}
			}
		);
    }

    /// <summary>
    /// Unlike the controller version, this has no logged-in check: the request is sent even when
    /// the stored token is empty.
    /// </summary>
    public void Logout( OnRequestComplete<string> logoutComplete )
	{
        string json = "{\"sid\":\"" + AppSettings.guitarDataBackendUserToken + "\"}";

        BackendRequest.Instance().POST(
           AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/logout?access_token=" + AppSettings.guitarDataBackendUserToken,
           null, json,
			( WWW www ) => 
			{
                ServerResponse response = GetResponseCode(www);
                // Only 204 is success; any other status, 200 included, is reported as failure.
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

        BackendRequest.Instance().POST(
            AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/reset",
            null, json,
            ( WWW www ) => 
            {
                ServerResponse response = GetResponseCode(www);
                // A reset request succeeds on 200, 202 or 204.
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

	public void CreateFCUser( string password, string email, OnRequestComplete<string> requestComplete )
    {
        string json = "{\"password\":\"" + EscapeJsonString(password) + "\",\"email\":\"" + EscapeJsonString(email) + "\"}";
        
        // Authorised with the app token, since no user session exists yet. On 200, the reply's
        // "id" field is returned.
        BackendRequest.Instance().POST(
            AppSettings.Instance().guitarDataBackendUrl + "/FCUsers?access_token=" + AppSettings.Instance().guitarDataBackendAppToken,
            null, json,
            (WWW www) =>
            {
                ServerResponse response = GetResponseCode(www);
                if (response == ServerResponse.OK)
                {
                    JsonObject jsonObj = new JsonObject(www.text);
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
		
		// Leaves the password out of the body when it is null or empty, so only the email changes.
		if (String.IsNullOrEmpty(password))
		{
			json = "{\"email\":\"" + EscapeJsonString(email) + "\"}";
		}
		else
		{
			json = "{\"password\":\"" + EscapeJsonString(password) + "\",\"email\":\"" + EscapeJsonString(email) + "\"}";
		}
		
		BackendRequest.Instance().PUT(
			AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me?access_token=" + AppSettings.guitarDataBackendUserToken,
			null, json,
			( WWW www ) => 
			{
                ServerResponse response = GetResponseCode(www);
                if( response == ServerResponse.OK)
				{
					requestComplete( true, response, string.Empty );
				}
				else
				{
					requestComplete( false, response, string.Empty );
					// Logs the reply body after the callback has run, for diagnosis.
					Debug.Log(www.text);
				}
			}
		);
	}

    /// <summary>
    /// POSTs the serialized FCUserData and returns the new record's "id" on 200; on failure, it
    /// logs the reply body.
    /// </summary>
    public void CreateFCUserData( FCUserData userData, OnRequestComplete<string> requestComplete )
    {
        BackendRequest.Instance().POST(
			AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData?access_token=" + AppSettings.guitarDataBackendUserToken,
            null, JsonUtility.ToJson(userData),
            ( WWW www ) =>
            {
                ServerResponse response = GetResponseCode(www);
                if (response == ServerResponse.OK)
                {
                    JsonObject jsonObj = new JsonObject(www.text);
                    string userDataId = jsonObj.GetString("id");

                    requestComplete( true, response, userDataId );
                }
                else
                {
                    requestComplete( false, response, string.Empty );
                    Debug.Log(www.text);
                }
            }
        );
    }

    /// <summary>
    /// Same address as CreateFCUserData, but with PUT; it returns the "id" from a 200 reply.
    /// </summary>
    public void UpdateFCUserData( FCUserData userData, OnRequestComplete<string> requestComplete )
    {
        BackendRequest.Instance().PUT(
            AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData?access_token=" + AppSettings.guitarDataBackendUserToken,
            null, JsonUtility.ToJson(userData),
            ( WWW www ) =>
            {
                ServerResponse response = GetResponseCode(www);
                if (response == ServerResponse.OK)
                {
                    JsonObject jsonObj = new JsonObject(www.text);
                    string userDataId = jsonObj.GetString("id");

                    requestComplete( true, response, userDataId );
                }
                else
                {
                    requestComplete( false, response, string.Empty );
                    Debug.Log(www.text);
                }
            }
        );
    }

    /// <summary>
    /// Fire and forget: the reply is ignored and no callback exists.
    /// </summary>
    public void ReportSongPlay( SongPlay songPlay )
    {
        BackendRequest.Instance().POST(
            AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData/songPlays?access_token=" + AppSettings.guitarDataBackendUserToken,
            null, JsonUtility.ToJson(songPlay),
            ( WWW www ) =>
            {
                // no resulting object for now
                return;
            }
        );
    }

    /// <summary>
    /// On 200, the reply is deserialized into FCUserData; any other status gives null.
    /// </summary>
    public void GetFCUserData( OnRequestComplete<FCUserData> onGetComplete )
    {
        BackendRequest.Instance().GET( AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData?access_token=" + AppSettings.guitarDataBackendUserToken, null,
            ( WWW www ) => 
            {
                ServerResponse response = GetResponseCode(www);
                if (response == ServerResponse.OK)
				{
                    string wwwText = www.text;
                    FCUserData data = JsonUtility.FromJson<FCUserData>(www.text);
                    onGetComplete( true, response, data );
                }
				else
				{
					onGetComplete( false, response, null );
				}
			}
        );
    }

		/// <summary>
		/// Fetches every skill progress under the user's data. On success the array is never null;
		/// other statuses give null.
		/// </summary>
		public void GetSkillProgresses( OnRequestComplete<SkillProgress[]> onGetComplete )
	{
		BackendRequest.Instance().GET( AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData/skillProgresses?access_token=" + AppSettings.guitarDataBackendUserToken, null,
			( WWW www ) => 
			{
                ServerResponse response = GetResponseCode(www);
                if (response == ServerResponse.OK)
				{
                    string wwwText = www.text;
                    SkillProgress[] data = null;
                    // A missing body, or one of four characters or fewer, gives an empty array
                    // without parsing; for example, "[]" has length 2 and returns
                    // SkillProgress[0].
                    if (www.text != null && www.text.Length > 4)
                    {
                         data = LocalData.ReadJsonArray<SkillProgress>( www.text );
                    }
                    else
                    {
                        data = new SkillProgress[0];
                    }

                    onGetComplete( true, response, data );
                }
				else
				{
					onGetComplete( false, response, null );
				}
			}
		);
	}
	
	/// <summary>
	/// The record's id goes in the path. RemoveParametersFromJson drops "id" and "fCUserDataId"
	/// from the body, so the record is named only by the URL. On failure, the raw reply text is
	/// passed back as the payload.
	/// </summary>
	public void UpdateSkillProgress( SkillProgress progress, OnRequestComplete<string> updateComplete )
	{		
		BackendRequest.Instance().PUT(
			AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData/skillProgresses/" + progress.id + "?access_token=" + AppSettings.guitarDataBackendUserToken,
			null, LocalData.RemoveParametersFromJson( new string[] { "id", "fCUserDataId" }, JsonUtility.ToJson( progress ) ),
			( WWW www ) => 
			{
                ServerResponse response = GetResponseCode(www);

				if (response == ServerResponse.OK)
				{
					updateComplete(true, response, string.Empty );
				}
				else
				{
					updateComplete(false, response, www.text );
				}
			}
		);
	}

	/// <summary>
	/// Sends the same stripped body as UpdateSkillProgress to the collection address. Success
	/// carries an empty string, and failure carries the reply text.
	/// </summary>
	public void CreateSkillProgress( SkillProgress progress, OnRequestComplete<string> createComplete )
	{
		BackendRequest.Instance().POST(
			AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData/skillProgresses?access_token=" + AppSettings.guitarDataBackendUserToken,
			null, LocalData.RemoveParametersFromJson( new string[] { "id", "fCUserDataId" }, JsonUtility.ToJson( progress ) ),
			( WWW www ) =>
			{
                ServerResponse response = GetResponseCode(www);

                if (response == ServerResponse.OK)
				{
					createComplete( true, response, string.Empty);
				}
				else
				{
					createComplete( false, response, www.text);
				}
			}
		);
	}
	
	/// <summary>
	/// Asks only for daily progresses whose timestamp is greater than the given value, written with
	/// InvariantCulture so the decimal separator is always ".".
	/// </summary>
	public void GetDailyProgressesAfterTimestamp( double timestamp, OnRequestComplete<DailyProgress[]> onGetComplete )
	{
        BackendRequest.Instance().GET( AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData/dailyProgresses?filter[where][timestamp][gt]=" 
                                       + timestamp.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&access_token=" + AppSettings.guitarDataBackendUserToken, null,
			( WWW www ) => 
			{
                ServerResponse response = GetResponseCode(www);
                if (response == ServerResponse.OK)
				{
                    string wwwText = www.text;
                    DailyProgress[] data = null;
                    // As with skill progresses, a null or short body such as "[]" gives an empty
                    // array instead of a parse.
                    if (www.text != null && www.text.Length > 4)
                    {
                         data = LocalData.ReadJsonArray<DailyProgress>( www.text );
                    }
                    else
                    {
                        data = new DailyProgress[0];
                    }

                    onGetComplete( true, response, data );
                }
				else
				{
					onGetComplete( false, response, null );
				}
			}
		);
	}

	/// <summary>
	/// Updates one daily progress by id. The body has "id" and "fCUserDataId" removed, and failure
	/// returns the reply text.
	/// </summary>
	public void UpdateDailyProgress( DailyProgress progress, OnRequestComplete<string> updateComplete )
	{		
		BackendRequest.Instance().PUT(
			AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData/dailyProgresses/" + progress.id + "?access_token=" + AppSettings.guitarDataBackendUserToken,
			null, LocalData.RemoveParametersFromJson( new string[] { "id", "fCUserDataId" }, JsonUtility.ToJson( progress ) ),
			( WWW www ) => 
			{
                ServerResponse response = GetResponseCode(www);

				if (response == ServerResponse.OK)
				{
					updateComplete(true, response, string.Empty );
				}
				else
				{
					updateComplete(false, response, www.text );
				}
			}
		);
	}

	/// <summary>
	/// Creates a daily progress from the stripped body; the new record's id is not read from the
	/// reply.
	/// </summary>
	public void CreateDailyProgress( DailyProgress progress, OnRequestComplete<string> createComplete )
	{
		BackendRequest.Instance().POST(
			AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/fCUserData/dailyProgresses?access_token=" + AppSettings.guitarDataBackendUserToken,
			null, LocalData.RemoveParametersFromJson( new string[] { "id", "fCUserDataId" }, JsonUtility.ToJson( progress ) ),
			( WWW www ) =>
			{
                ServerResponse response = GetResponseCode(www);

                if (response == ServerResponse.OK)
				{
					createComplete( true, response, string.Empty);
				}
				else
				{
					createComplete( false, response, www.text);
				}
			}
		);
	}

	/// <summary>
	/// POSTs ukulele user data to its own ukeUserData address and returns the reply's "id" on 200;
	/// it logs the body on failure.
	/// </summary>
	public void CreateUkeUserData( UkeUserData userData, OnRequestComplete<string> requestComplete )
	{
		BackendRequest.Instance().POST(
			AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/ukeUserData?access_token=" + AppSettings.guitarDataBackendUserToken,
			null, JsonUtility.ToJson(userData),
			( WWW www ) =>
			{
                ServerResponse response = GetResponseCode(www);
                if (response == ServerResponse.OK)
				{
					JsonObject jsonObj = new JsonObject(www.text);
					string userDataId = jsonObj.GetString("id");

					requestComplete( true, response, userDataId );
				}
				else
				{
					requestComplete( false, response, string.Empty );
					Debug.Log(www.text);
				}
			}
		);
	}

	/// <summary>
	/// Same address with PUT, returning the "id" from a 200 reply.
	/// </summary>
	public void UpdateUkeUserData( UkeUserData userData, OnRequestComplete<string> requestComplete )
	{
		BackendRequest.Instance().PUT(
			AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/ukeUserData?access_token=" + AppSettings.guitarDataBackendUserToken,
			null, JsonUtility.ToJson(userData),
			( WWW www ) =>
			{
                ServerResponse response = GetResponseCode(www);
                if (response == ServerResponse.OK)
				{
					JsonObject jsonObj = new JsonObject(www.text);
					string userDataId = jsonObj.GetString("id");

					requestComplete( true, response, userDataId );
				}
				else
				{
					requestComplete( false, response, string.Empty );
					Debug.Log(www.text);
				}
			}
		);
	}

	/// <summary>
	/// Fire and forget, like ReportSongPlay, but sent to the ukeSongPlays collection.
	/// </summary>
	public void ReportUkeSongPlay( UkeSongPlay songPlay )
	{
		BackendRequest.Instance().POST(
			AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/ukeUserData/ukeSongPlays?access_token=" + AppSettings.guitarDataBackendUserToken,
			null, JsonUtility.ToJson(songPlay),
			( WWW www ) =>
			{
				// no resulting object for now
				return;
			}
		);
	}

	/// <summary>
	/// On 200, the reply is deserialized into UkeUserData; other statuses give null.
	/// </summary>
	public void GetUkeUserData( OnRequestComplete<UkeUserData> onGetComplete )
	{
		BackendRequest.Instance().GET( AppSettings.Instance().guitarDataBackendUrl + "/FCUsers/me/ukeUserData?access_token=" + AppSettings.guitarDataBackendUserToken, null,
			( WWW www ) => 
			{
                ServerResponse response = GetResponseCode(www);
                if (response == ServerResponse.OK)
				{
					UkeUserData data = JsonUtility.FromJson<UkeUserData>(www.text);
					onGetComplete( true, response, data );
				}
				else
				{
					onGetComplete( false, response, null );
				}
			}
		);
	}

	private static string EscapeJsonString( string value )
	{
		if( value == null )
			return string.Empty;

		System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
		foreach( char c in value )
		{
			switch( c )
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if( c < 0x20 )
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Derives the status from the response headers. With no headers, or no STATUS header, and a
	/// non-empty error, it logs the error and returns NO_CONNECTION. If there is no error in those
	/// cases, response stays 0, which is an unnamed value that matches no success check. Otherwise
	/// the STATUS line is parsed.
	/// </summary>
	public static ServerResponse GetResponseCode( WWW request )
	{
		int response = 0;
		if( request.responseHeaders == null )
		{
			if( !string.IsNullOrEmpty( request.error ) )
			{
				Debug.Log( "Server error: " + request.error );
				return ServerResponse.NO_CONNECTION;
			}
		}
		else if( !(request.responseHeaders.ContainsKey("STATUS")))
		{
			if( !string.IsNullOrEmpty( request.error ) )
			{
				Debug.Log( "Server error: " + request.error );
				return ServerResponse.NO_CONNECTION;
			}
		}
		else
		{
			response = ParseResponseCode(request.responseHeaders["STATUS"]);	
		}
		
		return (ServerResponse)response;
	}

	/// <summary>
	/// Reads the second space-separated token as the code; "HTTP/1.1 200 OK" splits into three
	/// parts and returns 200. A line with fewer than three parts, such as "HTTP/1.1 200", is logged
	/// and returns 0. So is a non-numeric second token, because a failed TryParse leaves httpError
	/// at 0.
	/// </summary>
	public static int ParseResponseCode(string statusLine)
	{
		int httpError = 0;
		string[] statusSplit = statusLine.Split (' ');

		if (statusSplit.Length < 3)
		{
			Debug.LogError ("invalid response status: " + statusLine);
		}
		else if (!int.TryParse (statusSplit [1], out httpError))
		{
			Debug.LogError ("invalid response code: " + statusSplit [1]);
		}

		return httpError;
	}
}
