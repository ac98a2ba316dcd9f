/*
 * Keeps the player's account and profile in step between device storage and the backend.
 * InitUserManager loads the saved profile into _currentUserData. When the backend is enabled,
 * AutoLogin then reuses a stored token, logs an anonymous account in again with credentials
 * derived from AccessManager.GuitarDataCode, or creates that account. Registration, profile
 * updates, login and logout run as chained backend callbacks: they update the shared static token,
 * the PlayerPrefs keys and the profile, then report through an OnActionComplete callback. Each
 * setter that calls SaveUserData restamps the profile's updated-at time, which GetUserDataComplete
 * compares with the server copy to decide which side wins.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Facebook.Unity;

public class UserManager
{
    /// <summary>
    /// PlayerPrefs keys for the backend token, which is read and written through AESPlayerPrefs,
    /// and for its expiry, held as a Unix timestamp in seconds. The two file names are passed to
    /// LocalData.
    /// </summary>
    string accessTokenKey = "access_token";
    string accessTokenExpirationKey = "access_token_expires";
    string userDataFileName = "FCUserData";
    string songPlayFileName = "SongPlays";

    static string fcuserEmailAddressKey = "FCUser_email_address";
    /// <summary>
    /// Persists across launches in PlayerPrefs. An unset key reads back as an empty string, and
    /// Logout writes that same empty value.
    /// </summary>
    public static string UserEmail
    {
        get
        {
            return PlayerPrefs.GetString(fcuserEmailAddressKey, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString(fcuserEmailAddressKey, value);
        }
    }

    string isLoggedInWithEmailKey = "Logged_in_with_email";
    IUserData _currentUserData;
    List<ISongPlay> _songPlays;
    /// <summary>
    /// Static, so every caller sees the same token. AutoLogin and the login callbacks set it, and
    /// Logout clears it.
    /// </summary>
    public static string userBackendToken = string.Empty;

    /// <summary>
    /// Counts as logged in only while the token is longer than one character, so the empty string
    /// written by Logout reads as logged out.
    /// </summary>
    public static bool IsLoggedIn
    {
        get
        {
            return userBackendToken.Length > 1;
        }
    }

    /// <summary>
    /// Stored inverted: the key holds 0 for anonymous and 1 for e-mail login. A fresh install with
    /// no key therefore reads as anonymous.
    /// </summary>
    bool isAnonymous
    {
        get
        {
            return PlayerPrefs.GetInt(isLoggedInWithEmailKey, 0) == 0;
        }
        set
        {
            PlayerPrefs.SetInt(isLoggedInWithEmailKey, value ? 0 : 1);
        }
    }

    public UserManager()
    {

    }

    /// <summary>
    /// The local profile is loaded first, so _currentUserData already exists when AutoLogin starts
    /// backend work.
    /// </summary>
    public void InitUserManager()
    {
        LoadLocalUserData();
        if (AppSettings.Instance().useGuitarDataBackend)
        {
            AutoLogin();
        }

    }

    /// <summary>
    /// True for both forced registration types. In that mode AutoLogin never creates an anonymous
    /// account, and RegisterUser logs out and creates a new account instead of upgrading the
    /// current one.
    /// </summary>
    bool CheckShowRegistration()
    {
        return AppSettings.Instance().registration == AppSettings.RegistrationType.Forced
            || AppSettings.Instance().registration == AppSettings.RegistrationType.ForcedWithSkip;
    }

    /// <summary>
    /// Chooses the startup path from the stored token and its expiry: an empty token creates an
    /// anonymous account, an expired one logs in again, and a valid one syncs directly.
    /// </summary>
    void AutoLogin()
    {
        userBackendToken = AESPlayerPrefs.GetString(accessTokenKey);
        int expiration = PlayerPrefs.GetInt(accessTokenExpirationKey, 0);

        // In forced-registration mode a stored token is only used for syncing. When there is no
        // token, nothing is created or fetched.
        if (CheckShowRegistration())
        {
            if (IsLoggedIn)
            {
                GuitarDiaryManager.Instance().SyncBackend();
                GuitarDiaryManager.Instance().OverwriteLocalDataFromBackend();
            }

            return;
        }

        // An empty token means first launch, or a launch after Logout cleared the token.
        if (userBackendToken.Length == 0)
        {
            //first time, create username
            CreateAnonymousFCUser();
        }
        else if (DateTime.Now > TimeUtils.UnixTimeStampToDateTime(expiration))
        {
            if (!isAnonymous)
            {
            }
            else
            {
                //anonymous account
                isAnonymous = true;
                // Expired anonymous session: logs in again with the same derived e-mail and
                // password that CreateAnonymousFCUser registered.
                string guitarCode = AccessManager.GuitarDataCode;
                BackendController.Instance().Login(guitarCode + "@mellevel.net", guitarCode, AnonymousUserLoginComplete);
            }
        }
        else
        {
            // Token present and not yet expired, so the backend is synced without logging in
            // again. The other branches sync once their login has given a token.
            GuitarDiaryManager.Instance().SyncBackend();
            GuitarDiaryManager.Instance().OverwriteLocalDataFromBackend();
        }
    }

    /// <summary>
    /// Registers an account with the guitar code as password and an e-mail derived from it.
    /// UNPROCESSABLE_ENTITY is treated as "already registered" and leads straight to login; any
    /// other failure stops here.
    /// </summary>
    void CreateAnonymousFCUser()
    {
        string guitarCode = AccessManager.GuitarDataCode;
        BackendController.Instance().CreateFCUser(guitarCode, guitarCode + "@mellevel.net",
            delegate (bool success, BackendController.ServerResponse response, string returnObject)
            {
                if (success)
                {
                    BackendController.Instance().Login(guitarCode + "@mellevel.net", guitarCode,
                        AnonymousUserLoginComplete);
                    UserEmail = guitarCode + "@mellevel.net";
                }
                else if (response == BackendController.ServerResponse.UNPROCESSABLE_ENTITY)
                {
                    //Account already exists, try login
                    BackendController.Instance().Login(guitarCode + "@mellevel.net", guitarCode,
                        AnonymousUserLoginComplete);
                }
            });
    }

    /// <summary>
    /// On success, stores the token and its expiry. For example, a ttl of 3600 stores the current
    /// time plus one hour as whole Unix seconds. It then syncs the backend; on failure nothing is
    /// stored.
    /// </summary>
    void AnonymousUserLoginComplete(bool success, BackendController.ServerResponse response, AccessToken token)
    {
        if (success)
        {
            userBackendToken = token.id;
            isAnonymous = true;
            AESPlayerPrefs.SetString(accessTokenKey, userBackendToken);
            PlayerPrefs.SetInt(accessTokenExpirationKey,
                (int)TimeUtils.DateTimeToUnixTimeStamp(DateTime.Now.AddSeconds(token.ttl)));

            GuitarDiaryManager.Instance().SyncBackend();
        }
        else
        {
            //there was some problem, app cannot obtain backend token from server
        }
    }

    /// <summary>
    /// Needs all three conditions: not anonymous, a token present, and the stored expiry still in
    /// the future. An expired e-mail session returns false.
    /// </summary>
    public bool IsLoggedInWithEmail()
    {
        if (!isAnonymous && IsLoggedIn)
        {
            int expiration = PlayerPrefs.GetInt(accessTokenExpirationKey, 0);

            if (DateTime.Now < TimeUtils.UnixTimeStampToDateTime(expiration))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps the play with the user's data: it joins the saved song-play list, which the listeners
    /// are given, and is sent to the backend when the backend is in use.
    /// </summary>
    public void SongWasJustPlayed(Song song, float playedLength)
    {
        SongPlay songPlay = new SongPlay();
        songPlay.SetSongId(song.songIdInList ?? song.songId);
        songPlay.SetSongName(song.title);
        songPlay.SetArtist(song.artist);
        songPlay.SetGenre(song.genre.ToString());
        songPlay.SetLength(song.length);
        songPlay.SetPlayedLength(playedLength);
        songPlay.SetTimestamp(TimeUtils.DateTimeToUnixTimeStamp(DateTime.Now));
        songPlay.SetGuitarCode(_currentUserData.GetGuitarCode());
        songPlay.SetCodeIssuer(_currentUserData.GetCodeIssuer());
        songPlay.SetIntrumentMake(_currentUserData.GetInstrumentMake());
        songPlay.SetInstrumentModel(_currentUserData.GetInstrumentModel());
        songPlay.SetAgeGroup(_currentUserData.GetAgeGroup());
        songPlay.SetGender(_currentUserData.GetGender());
        songPlay.SetChordLevel((int)_currentUserData.GetCurrentChordLevel());
        songPlay.SetBestStreak(_currentUserData.GetBestStreak());

        _songPlays.Add(songPlay);
        SaveSongPlays();
        GuitarDiaryManager.Instance().SongPlaysUpdated(_songPlays);
        if (AppSettings.Instance().useGuitarDataBackend)
        {
            BackendManager.Instance().ReportSongPlay(songPlay);
        }
    }

    /// <summary>
    /// Without a token a new account is created. With one, forced registration logs out first and
    /// creates a fresh account, reporting 404 if logout fails. Otherwise the current account,
    /// anonymous or not, is updated in place with the new e-mail and password.
    /// </summary>
    public void RegisterUser(string email, string password, string ageGroup, string gender, string skillLevel, GuitarDiaryManager.OnActionComplete onComplete)
    {
        if (CheckShowRegistration())
        {
            if (!IsLoggedIn) CreateNewUser(email, password, ageGroup, gender, skillLevel, onComplete);
            else
            {
                Logout(delegate (bool success, int responseCode)
                {
                    if (success)
                    {
                        CreateNewUser(email, password, ageGroup, gender, skillLevel, onComplete);
                    }
                    else
                    {
                        onComplete(false, 404);
                    }
                });
            }
        }
        else
        {
            if (!IsLoggedIn) CreateNewUser(email, password, ageGroup, gender, skillLevel, onComplete);
            else
            {
                UpdateUser(email, password, ageGroup, gender, skillLevel, onComplete);
            }
        }

    }

    /// <summary>
    /// Same flow as the overload above, but passes a null skill level, so the reported level
    /// already in the profile is left unchanged.
    /// </summary>
    public void RegisterUser(string email, string password, string ageGroup, string gender, GuitarDiaryManager.OnActionComplete onComplete)
    {
        if (CheckShowRegistration())
        {
            if (!IsLoggedIn) CreateNewUser(email, password, ageGroup, gender, null, onComplete);
            else
            {
                Logout(delegate (bool success, int responseCode)
                {
                    if (success)
                    {
                        CreateNewUser(email, password, ageGroup, gender, null, onComplete);
                    }
                    else
                    {
                        onComplete(false, 404);
                    }
                });
            }
        }
        else
        {
            if (!IsLoggedIn) CreateNewUser(email, password, ageGroup, gender, null, onComplete);
            else
            {
                UpdateUser(email, password, ageGroup, gender, null, onComplete);
            }
        }
    }

    /// <summary>
    /// Creates the account, then logs in with syncBackend false, so backend data does not overwrite
    /// _currentUserData before the new profile fields are written by CreateUserData.
    /// </summary>
    void CreateNewUser(string email, string password, string ageGroup, string gender, string skillLevel, GuitarDiaryManager.OnActionComplete onComplete)
    {
        BackendController.Instance().CreateFCUser(password, email, delegate (bool success, BackendController.ServerResponse response, string returnObject)
        {
            if (success)
            {
                LoginWithEmailAndPassword(email, password, delegate (bool success2, int responseCode)
                {
                    if (success2)
                    {
                        UserEmail = email;
                        isAnonymous = false;

                        MellevelAnalytics.Instance().MixpanelLogEvent("CreatedAccount", null);
                        FB.LogAppEvent("CreatedAccount");

                        CreateUserData(ageGroup, gender, skillLevel, onComplete);
                    }
                    else
                    {
                        Debug.Log("Failed at Registering FCUser with response: " + response.ToString());
                        onComplete(false, (int)response);
                    }
                }, false);
            }
            else
            {
                Debug.Log("Failed at Registering FCUser with response: " + response.ToString());
                onComplete(false, (int)response);
            }
        });
    }

    /// <summary>
    /// Guards against a missing token by reporting 404 without calling the backend.
    /// </summary>
    void UpdateUser(string email, string password, string ageGroup, string gender, string skillLevel, GuitarDiaryManager.OnActionComplete onComplete)
    {
        if (!IsLoggedIn)
        {
            onComplete(false, 404);
            return;
        }

        BackendController.Instance().UpdateFCUser(password, email, delegate (bool success, BackendController.ServerResponse response, string returnObject)
        {
            if (success)
            {
                isAnonymous = false;
                UserEmail = email;
                UpdateUserData(ageGroup, gender, skillLevel, onComplete);
            }
            else
            {
                Debug.Log("Failed at updating FCUser with response: " + response.ToString());
                onComplete(false, (int)response);
            }
        });
    }

    /// <summary>
    /// The guitar code is filled in only when empty, while the code issuer is always overwritten.
    /// The local save runs whether or not the backend update succeeded.
    /// </summary>
    void UpdateUserData(string ageGroup, string gender, string skillLevel, GuitarDiaryManager.OnActionComplete onComplete)
    {
        _currentUserData.SetAgeGroup(ageGroup);
        _currentUserData.SetGender(gender);
        if (skillLevel != null)
        {
            _currentUserData.SetReportedLevel(skillLevel);
        }
        if (string.IsNullOrEmpty(_currentUserData.GetGuitarCode()))
        {
            _currentUserData.SetGuitarCode(AccessManager.GuitarDataCode);
        }
        _currentUserData.SetCodeIssuer(GuitarCodeManager.GuitarCodeIssuer);

        BackendController.Instance().UpdateUserData(_currentUserData, delegate (bool success, BackendController.ServerResponse response, string returnObject)
        {
            GuitarDiaryManager.Instance().SaveAllLocalData();
            if (success)
            {
                onComplete(true, (int)response);
            }
            else
            {
                Debug.Log("Failed at updating FCUserData with response: " + response.ToString());
                onComplete(true, (int)response);
            }
        });
    }

    /// <summary>
    /// In forced-registration mode the account was just created after a logout, so a new user-data
    /// record is created. Otherwise the record belonging to the current account is updated.
    /// </summary>
    void CreateUserData(string ageGroup, string gender, string skillLevel, GuitarDiaryManager.OnActionComplete onComplete)
    {
        _currentUserData.SetAgeGroup(ageGroup);
        _currentUserData.SetGender(gender);
        if (skillLevel != null)
        {
            _currentUserData.SetReportedLevel(skillLevel);
        }
        if (string.IsNullOrEmpty(_currentUserData.GetGuitarCode()))
        {
            _currentUserData.SetGuitarCode(AccessManager.GuitarDataCode);
        }
        _currentUserData.SetCodeIssuer(GuitarCodeManager.GuitarCodeIssuer);

        if (CheckShowRegistration())
        {
            BackendController.Instance().CreateUserData(_currentUserData, delegate (bool success, BackendController.ServerResponse response, string returnObject)
            {
                GuitarDiaryManager.Instance().SaveAllLocalData();
                if (success)
                {
                    onComplete(true, (int)response);
                }
                else
                {
                    Debug.Log("Failed at updating UkeUserData with response: " + response.ToString());
                    onComplete(true, (int)response);
                }
            });
        }
        else
        {
            BackendController.Instance().UpdateUserData(_currentUserData, delegate (bool success, BackendController.ServerResponse response, string returnObject)
            {
                GuitarDiaryManager.Instance().SaveAllLocalData();
                if (success)
                {
                    onComplete(true, (int)response);
                }
                else
                {
                    Debug.Log("Failed at updating FCUserData with response: " + response.ToString());
                    onComplete(true, (int)response);
                }
            });
        }
    }

    /// <summary>
    /// When the e-mail changes, the account e-mail is updated first with a null password, and the
    /// profile fields are sent only after that succeeds. When the e-mail is unchanged, only age
    /// group and gender are sent.
    /// </summary>
    public void UpdateUserInfo(string email, string ageGroup, string gender, GuitarDiaryManager.OnActionComplete onComplete)
    {
        if (email != UserEmail)
        {
            BackendController.Instance().UpdateFCUser(null, email, delegate (bool success, BackendController.ServerResponse response, string returnObject)
            {
                if (success)
                {
                    _currentUserData.SetAgeGroup(ageGroup);
                    _currentUserData.SetGender(gender);
                    if (string.IsNullOrEmpty(_currentUserData.GetGuitarCode()))
                    {
                        _currentUserData.SetGuitarCode(AccessManager.GuitarDataCode);
                    }
                    _currentUserData.SetCodeIssuer(GuitarCodeManager.GuitarCodeIssuer);
                    UserEmail = email;

                    BackendController.Instance().UpdateUserData(_currentUserData, delegate (bool success2, BackendController.ServerResponse response2, string returnObject2)
                    {
                        if (success2)
                        {
                            onComplete(true, (int)response2);
                        }
                        else
                        {
                            Debug.Log("Failed at updating FCUserData with response: " + response2.ToString());
                            onComplete(true, (int)response2);
                        }

                        GuitarDiaryManager.Instance().SaveAllLocalData();
                    });
                }
                else onComplete(false, (int)response);
            });
        }
        else
        {
            // Unlike the e-mail-change branch, the guitar code and code issuer are not touched
            // here.
            _currentUserData.SetAgeGroup(ageGroup);
            _currentUserData.SetGender(gender);

            BackendController.Instance().UpdateUserData(_currentUserData, delegate (bool success2, BackendController.ServerResponse response2, string returnObject2)
            {
                if (success2)
                {
                    onComplete(true, (int)response2);
                }
                else
                {
                    Debug.Log("Failed at updating FCUserData with response: " + response2.ToString());
                    onComplete(true, (int)response2);
                }

                GuitarDiaryManager.Instance().SaveAllLocalData();
            });
        }


    }


    //Login

    public void LoginWithEmailAndPassword(string email, string password, GuitarDiaryManager.OnActionComplete onComplete, bool syncBackend = true)
    {
        // On success, stores the token, expiry, e-mail and non-anonymous flag before calling
        // onComplete. With syncBackend true, the default, local data is replaced by the backend
        // copy first.
        BackendController.Instance().Login(email, password, delegate (bool success, BackendController.ServerResponse response, AccessToken returnObject)
        {
            if (success)
            {
                userBackendToken = returnObject.id;
                AESPlayerPrefs.SetString(accessTokenKey, userBackendToken);
                UserEmail = email;
                isAnonymous = false;
                PlayerPrefs.SetInt(accessTokenExpirationKey,
                    (int)TimeUtils.DateTimeToUnixTimeStamp(DateTime.Now.AddSeconds(returnObject.ttl)));

                if (syncBackend) GuitarDiaryManager.Instance().OverwriteLocalDataFromBackend();
                onComplete(true, (int)response);
            }
            else
            {
                onComplete(false, (int)response);
            }
        });
    }

    /// <summary>
    /// Only a successful backend logout clears the token, e-mail, guitar code and expiry and
    /// deletes all local files. onComplete runs in both cases with the response code.
    /// </summary>
    public void Logout(GuitarDiaryManager.OnActionComplete onComplete)
    {
        BackendController.Instance().Logout(delegate (bool success, BackendController.ServerResponse response, string returnObject)
        {
            if (success)
            {
                AccessManager.GuitarDataCode = string.Empty;
                userBackendToken = string.Empty;
                AESPlayerPrefs.SetString(accessTokenKey, string.Empty);
                isAnonymous = true;
                UserEmail = string.Empty;
                PlayerPrefs.SetInt(accessTokenExpirationKey, 0);

                LocalData.DeleteAllLocalFiles();

                // Reloads local data after the files are deleted.
                GuitarDiaryManager.Instance().LoadLocalData(true);

                // With the token now empty, AutoLogin creates a new anonymous account unless
                // registration is forced.
                AutoLogin();
            }

            onComplete(success, (int)response);
        });
    }

    //user data
    public void SyncUserDataWithBackend()
    {
        // Fetches the server profile; GetUserDataComplete then decides whether the server or the
        // local copy wins.
        BackendController.Instance().GetUserData(GetUserDataComplete);
    }

    /// <summary>
    /// Takes the server profile and song plays unconditionally, without comparing timestamps, and
    /// saves the profile locally.
    /// </summary>
    public void GetUserDataFromBackend()
    {
        SyncSongPlaysFromBackend();
        BackendController.Instance().GetUserData(delegate (bool success, BackendController.ServerResponse response, IUserData returnObject)
        {

            if (success)
            {
                _currentUserData = returnObject;
                GuitarDiaryManager.Instance().UserDataWasUpdated(_currentUserData);
                SaveUserData();
            }
        });
    }

    void CreateFCUserDataComplete(bool success, BackendController.ServerResponse response, string uDataId)
    {
        if (success)
        {
        }
        else
        {
        }
    }

    /// <summary>
    /// The newer updated-at timestamp wins. For example, a server value of 200 against a local
    /// value of 150 replaces the local profile. A server value of 100 against 150 pushes the local
    /// profile up. Equal values do nothing.
    /// </summary>
    void GetUserDataComplete(bool success, BackendController.ServerResponse response, IUserData userData)
    {
        if (success)
        {
            //whoa sweet

            Debug.Log("User data complete\n");

            if (userData.GetUpdatedAtTimestamp() > _currentUserData.GetUpdatedAtTimestamp())
            {
                //server (more) right
                _currentUserData = userData;
                GuitarDiaryManager.Instance().UserDataWasUpdated(_currentUserData);
                // SaveUserData restamps the adopted server profile with the current time, so the
                // local copy ends up newer than the server's.
                SaveUserData();
            }
            else if (userData.GetUpdatedAtTimestamp() < _currentUserData.GetUpdatedAtTimestamp())
            {
                //local (more) right
                BackendController.Instance().UpdateUserData(_currentUserData,
                    delegate (bool success2, BackendController.ServerResponse response2, string returnObject)
                    {
                        if (success2)
                        {
                            //sweet!
                        }
                        else
                        {
                            Debug.Log("FCUserData update failed with response code: " + response2.ToString());
                        }
                    });
            }
        }
        else
        {
            // A missing server record is created from the local profile, with the current guitar
            // code filled in first.
            if (response == BackendController.ServerResponse.NOT_FOUND)
            {
                Debug.Log("Did not find user data on backend, creating new");
                //does not exist, create new user data
                _currentUserData.SetGuitarCode(AccessManager.GuitarDataCode);
                BackendController.Instance().CreateUserData(_currentUserData, CreateFCUserDataComplete);
            }
        }
    }

    //song play data
    public void SyncSongPlaysFromBackend()
    {
        // Replaces the whole song-play list with the server's array; nothing is merged.
        BackendController.Instance().GetSongPlays(delegate (bool success, BackendController.ServerResponse response, ISongPlay[] returnObject)
        {
            if (success)
            {
                _songPlays = new List<ISongPlay>(returnObject);
                GuitarDiaryManager.Instance().SongPlaysUpdated(_songPlays);

                Debug.Log("Got songplays: " + _songPlays.Count);
            }
        });
    }

    /// <summary>
    /// Without a saved file, a new profile is created and given the current guitar code. The
    /// listener is always notified with whatever profile results; the saved song plays are loaded
    /// with it.
    /// </summary>
    public void LoadLocalUserData()
    {
        if (!LocalData.FileExists(userDataFileName))
        {
            Debug.Log("No previous data, creating new FCUserData");
            _currentUserData = new FCUserData();
            _currentUserData.SetGuitarCode(AccessManager.GuitarDataCode);
        }
        else
        {
            string saveData = LocalData.LoadTextFromFile(userDataFileName);
            if (saveData != string.Empty)
            {
                _currentUserData = FCUserData.CreateFromJson(saveData);
            }
            else
            {
                // The file exists but is empty, so a new profile is created without setting a
                // guitar code.
                Debug.Log("Couldn't find the file, creating new FCUserData");
                _currentUserData = new FCUserData();
            }
        }

        GuitarDiaryManager.Instance().UserDataWasUpdated(_currentUserData);

        _songPlays = new List<ISongPlay>();
        if (LocalData.FileExists(songPlayFileName))
        {
            _songPlays.AddRange(LocalData.ReadJSONListToListObjects<SongPlay>(JSONList.CreateFromJson(LocalData.LoadTextFromFile(songPlayFileName))));
        }
        GuitarDiaryManager.Instance().SongPlaysUpdated(_songPlays);
    }

    /// <summary>
    /// Stamps the profile with the current UTC time as Unix seconds before serializing it with
    /// JsonUtility. Every local save therefore makes the profile count as newer in
    /// GetUserDataComplete.
    /// </summary>
    public void SaveUserData()
    {
        _currentUserData.SetUpdatedAtTimestamp(TimeUtils.DateTimeToUnixTimeStamp(DateTime.UtcNow));
        string jsonList = JsonUtility.ToJson(_currentUserData);
        bool saved = LocalData.SaveTextToFile(userDataFileName, jsonList);

        if (!saved)
        {
            Debug.Log("Saving user data failed");
        }
    }

    /// <summary>
    /// Wraps the list in a JSONList, because JsonUtility cannot serialize a bare list as the
    /// top-level value.
    /// </summary>
    public void SaveSongPlays()
    {
        string jsonList = JsonUtility.ToJson(new JSONList()
        {
            jsonList = LocalData.ConvertToJSONList(_songPlays)
        });
        bool saved = LocalData.SaveTextToFile(songPlayFileName, jsonList);

        if (!saved)
        {
            Debug.Log("Saving user data failed");
        }
    }

    public IUserData GetCurrentUserData()
    {
        return _currentUserData;
    }

    public List<ISongPlay> GetSongPlays()
    {
        return _songPlays;
    }

    public string GetAgeGroup()
    {
        return _currentUserData.GetAgeGroup();
    }

    public string GetEmail()
    {
        return UserEmail;
    }

    public string GetGender()
    {
        return _currentUserData.GetGender();
    }

    public ChordLevel GetCurrentChordLevel()
    {
        // Before any profile is loaded, reports Hard as the default.
        if (_currentUserData == null) return ChordLevel.Hard;
        return _currentUserData.GetCurrentChordLevel();
    }

    public void SetCurrentChordLevel(ChordLevel chordLevel)
    {
        // Skips the disk write when no profile is loaded or the level is unchanged.
        if(_currentUserData == null || _currentUserData.GetCurrentChordLevel() == chordLevel)
        {
            return;
        }

        _currentUserData.SetCurrentChordLevel(chordLevel);
        SaveUserData();
    }

    public void SetGuitarModel(string model)
    {
        if (_currentUserData.GetInstrumentModel() == model) return;
        _currentUserData.SetInstrumentModel(model);
        SaveUserData();
    }

    /// <summary>
    /// SetAgeGroup and SetGender only change memory. They are persisted by the next SaveUserData or
    /// backend update.
    /// </summary>
    public void SetAgeGroup(string ageGroup)
    {
        if (_currentUserData.GetAgeGroup() == ageGroup) return;
        _currentUserData.SetAgeGroup(ageGroup);
    }
    public void SetGender(string gender)
    {
        if (_currentUserData.GetGender() == gender) return;
        _currentUserData.SetGender(gender);
    }

    public string GetGuitarModel()
    {
        // An empty model string is reported as null; null passes through unchanged.
        if (_currentUserData.GetInstrumentModel() != null && _currentUserData.GetInstrumentModel().Length <= 0) return null;
        return _currentUserData.GetInstrumentModel();
    }

    public void SetGuitarMake(string make)
    {
        if (_currentUserData.GetInstrumentMake() == make) return;
        _currentUserData.SetInstrumentMake(make);
        SaveUserData();
    }

    public string GetGuitarMake()
    {
        if (_currentUserData.GetInstrumentMake() != null && _currentUserData.GetInstrumentMake().Length <= 0) return null;
        return _currentUserData.GetInstrumentMake();
    }

    /// <summary>
    /// Stores the texture as JPG bytes encoded to Base64 inside the profile, so the image travels
    /// with the profile JSON.
    /// </summary>
    public void SetGuitarImage(Texture2D image)
    {
        _currentUserData.SetInstrumentImageB64(Convert.ToBase64String(image.EncodeToJPG()));
        SaveUserData();
    }
    public Texture2D GetGuitarImage()
    {
        if (_currentUserData.GetInstrumentImageB64() != null && _currentUserData.GetInstrumentImageB64().Length > 0)
        {
            // The 512 by 512 size is only a starting size: LoadImage resizes the texture to the
            // decoded image's own dimensions.
            Texture2D image = new Texture2D(512, 512);
            byte[] imageBytes = Convert.FromBase64String(_currentUserData.GetInstrumentImageB64());
            image.LoadImage(imageBytes);
            return image;
        }

        return null;
    }

    public int GetPlayerLevel()
    {
        return _currentUserData.GetPlayerLevel();
    }

    public void SetPlayerLevel(int level)
    {
        _currentUserData.SetPlayerLevel(level);
        SaveUserData();
    }

    public double GetCurrentLevelExperience()
    {
        return _currentUserData.GetPlayerLevelExperience();
    }

    public void SetCurrentLevelExperience(double exp)
    {
        _currentUserData.SetPlayerLevelExperience(exp);
        SaveUserData();
    }

    /// <summary>
    /// Raises the level by one and sets that level's starting experience, then saves once.
    /// </summary>
    public void AdvancePlayerLevelByOne(double newLevelExp)
    {
        _currentUserData.SetPlayerLevel(_currentUserData.GetPlayerLevel() + 1);
        _currentUserData.SetPlayerLevelExperience(newLevelExp);
        SaveUserData();
    }

    public string GetReportedLevel()
    {
        return _currentUserData.GetReportedLevel();
    }

    public void SetReportedLevel(string level)
    {
        _currentUserData.SetReportedLevel(level);
        SaveUserData();
    }

    public string GetCodeIssuer()
    {
        return _currentUserData.GetCodeIssuer();
    }

    public void SetCodeIssuer(string codeIssuer)
    {
        _currentUserData.SetCodeIssuer(codeIssuer);
        SaveUserData();
    }
}
