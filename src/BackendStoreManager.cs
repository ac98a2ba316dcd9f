/*
 * Keeps one record per device in each named Kii Cloud bucket of the logged-in user, matched by a
 * devID field set to the Android device ID. Callers queue writes with Update and reads with Fetch.
 * The coroutine started in Start polls once a second and, when the device policy allows it, logs
 * in if needed and then flushes both queues through PerformCompleteUpdates and
 * PerformCompleteFetches. StoreValues and Clear act at once instead, logging in first when no user
 * is current. Every network step is asynchronous, and all queue state lives in static fields
 * shared by these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using KiiCorp.Cloud.Storage;

using UnityEngine;

using Utility.Collections;

/// <summary>
/// App-specific storage using KiiCloud
/// </summary> 
public class BackendStoreManager : MonoBehaviour
{   
    /// <summary>
    /// Receives the stored record of a bucket as key/value pairs, or null when the query failed or
    /// found no record.
    /// </summary>
    public delegate void FetchCallback(Dictionary<string, object> data);

    private static string deviceID = null;

    private static BackendStoreManager instance = null;

    /// <summary>
    /// Pending writes per bucket name, key to value; a bucket's entry is removed only in the
    /// success callback of a store of that bucket.
    /// </summary>
    private static Dictionary<string, Dictionary<string, object>> bucketToUpdate = new Dictionary<string, Dictionary<string, object>>();
    /// <summary>
    /// Pending fetch callbacks per bucket name; each callback is removed from its list just before
    /// it is invoked.
    /// </summary>
    private static Dictionary<string, List<FetchCallback>> bucketToFetch = new Dictionary<string, List<FetchCallback>>();
    /// <summary>
    /// Buckets whose queued writes are being saved right now, so the once-a-second poll does not
    /// start a second save of the same bucket before the first one answers.
    /// </summary>
    private static HashSet<string> bucketsStoring = new HashSet<string>();


    /// <summary>
    /// Both flags drive the poll in UpdateCoroutine; while both are false the poll sends nothing.
    /// </summary>
    public static bool HasUpdates { get { return bucketToUpdate.Count > 0; } }
    public static bool HasFetches { get { return bucketToFetch.Count > 0; } }

    public static bool IsLoggedIn { get { return KiiUser.CurrentUser != null; } }
    /// <summary>
    /// True from the start of Login until its callback or its synchronous failure has run; the
    /// store, clear and poll paths check it so they do not start another login while one is
    /// running.
    /// </summary>
    public static bool IsLoggingIn { get; private set; }

    public static string DeviceID
    {
        get
        {
            // Read once through JNI from Android's Settings.Secure ANDROID_ID and cached in the
            // static field for every later query.
            if(deviceID == null)
            {
                AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currenetActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject contentResolver = currenetActivity.Call<AndroidJavaObject>("getContentResolver");
                AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
                string android_id = secure.GetStatic<string>("ANDROID_ID");
                deviceID = secure.CallStatic<string>("getString", contentResolver, android_id);
            }

            return deviceID;
        }
    }

    /// <summary>
    /// Registers this component as the instance and starts the endless polling loop, which runs
    /// only while this component's GameObject is active.
    /// </summary>
    void Start()
    {
        instance = this;
        StartCoroutine(UpdateCoroutine());
    }
    IEnumerator UpdateCoroutine()
    {
        // Delay before the next login attempt: zero for the first try, 33 seconds after any
        // attempt until one succeeds. For example, a login that fails at time t is retried no
        // sooner than t + 33 seconds, and a success resets the delay so that a later logout logs
        // in again at once.
        float loginAttemptInterval = 0.0f;

        while(true)
        {
            if(HasUpdates || HasFetches)
            {
                // While the device policy says processing is unsafe, work is held back rather than
                // dropped; the queues stay filled and the check repeats a second later.
                if(DevicePolicy.IsNowSafeToProcess)
                {
                    if (IsLoggedIn)
                    {
                        if (HasUpdates)
                            PerformCompleteUpdates();

                        if (HasFetches)
                            PerformCompleteFetches();
                    }
                    else if(!IsLoggingIn)
                    {
                        yield return new WaitForSeconds(loginAttemptInterval);       // Kii Cloud has a throttle on failed login attempts
                        loginAttemptInterval = 33.0f;
                        // The delay is raised before Login is called so a failure keeps it; only
                        // the successful login callback sets it back to zero.
                        Login(() => { loginAttemptInterval = 0.0f; }); 
                    }
                }
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// Logs in with the credentials from AppSettings. IsLoggingIn is set first and cleared in a
    /// finally block, both in the asynchronous callback and when LogIn throws before returning, so
    /// the flag is cleared on either outcome. The success or failure callback runs before the flag
    /// is cleared, so code started from success still sees IsLoggingIn as true.
    /// </summary>
    public static void Login(Action success = null, Action<Exception> failure = null)
    {
        Utility.Log.Message("Kii login...\n");

        IsLoggingIn = true;
        try
        {
            KiiUser.LogIn(AppSettings.Instance().kiiUsername_, AppSettings.Instance().kiiPassword_, (user, e) =>
            {
                try
                {
                    if (e != null)
                    {
                        Utility.Log.Message("... Kii login failed: " + e.Message + "\n");
                        if (failure != null) failure(e);
                    }
                    else
                    {
                        Utility.Log.Message("... Kii login succesful.\n");
                        if (success != null) success();
                    }
                }
                finally
                {
                    IsLoggingIn = false;
                }
            });
        } catch (Exception e) {
            try
            {
                Utility.Log.Message("... Kii login failed: " + e.Message + "\n");
                if (failure != null) failure(e);
            }
            finally
            {
                IsLoggingIn = false;
            }
        }
    }

    /// <summary>
    /// Queues one value for a later poll; writing the same key again before it is stored replaces
    /// the earlier value.
    /// </summary>
    public static void Update(string key, object value, string bucket)
    {
        bucketToUpdate.GetOrDefault(bucket)[key] = value;
    }

    /// <summary>
    /// Merges every pair of data into the bucket's pending values, each key overwriting any earlier
    /// pending value of the same name.
    /// </summary>
    public static void Update(Dictionary<string, object> data, string bucket)
    {
        Dictionary<string, object> store = bucketToUpdate.GetOrDefault(bucket);
        foreach (var item in data)
            store[item.Key] = item.Value;
    }

    /// <summary>
    /// Queues a callback to receive the bucket's record on a later poll; adding the same callback
    /// twice queues it twice, and it is then invoked twice.
    /// </summary>
    public static void Fetch(string bucket, FetchCallback action)
    {
        bucketToFetch.GetOrDefault(bucket).Add(action);
    }

    /// <summary>
    /// Saves data right away, bypassing the queues. With a current user it stores directly; with no
    /// login running it logs in and stores on success; while a login is already running it passes
    /// an InvalidOperationException to failure instead of waiting.
    /// </summary>
    public static void StoreValues(Dictionary<string, object> data, string bucket, Action success = null, Action<Exception> failure = null)
    {
        if(IsLoggedIn)
        {
            PerformStoreValues(data, bucket, success, failure);
        }
        else if(!IsLoggingIn)
        {
            Login(() => { PerformStoreValues(data, bucket, success, failure); });
        }
        else if (failure != null)
        {
            failure(new InvalidOperationException("Login is in progress"));
        }
    }

    /// <summary>
    /// Deletes this device's record from the bucket. Unlike StoreValues, it starts a login only
    /// when the device policy allows processing, and when a login is already running or the policy
    /// forbids it, neither callback is called.
    /// </summary>
    public static void Clear(string bucket, Action success = null, Action<Exception> failure = null)
    {
        if (IsLoggedIn)
        {
            PerformClear(bucket, success, failure);
        }
        else if (!IsLoggingIn && DevicePolicy.IsNowSafeToProcess)
        {
            Login(() => { PerformClear(bucket, success, failure); });
        }
    }

    /// <summary>
    /// Runs a devID query on the bucket and passes the first match, converted to a dictionary, to
    /// action; a query error and an empty result both give null. Exceptions thrown before the query
    /// is sent are logged and passed to failure.
    /// </summary>
    private static void RecallValues(string bucket, Action<Dictionary<string, object>> action, Action<Exception> failure = null)
    {
        try {
            KiiQuery query = new KiiQuery(KiiClause.Equals("devID", DeviceID));
            KiiUser.CurrentUser.Bucket(bucket).Query(query, (result, e) =>
            {
                if (action != null)
                    action(e != null || result.Count == 0 ? null : KiiObjectToDictionary(result[0]));
            });
        } catch (Exception e) {
            Utility.Log.Error("Could not recall entry due to error " + e.ToString() + "\n");
            if (failure != null) failure(e);
        }
    }

    /// <summary>
    /// Flushes the fetch queue now, logging in first when no user is current; does nothing while a
    /// login is running.
    /// </summary>
    private static void CompleteFetches()
    {
        if (IsLoggedIn)
        {
            PerformCompleteFetches();
        }
        else if (!IsLoggingIn)
        {
            Login(PerformCompleteFetches);
        }
    }
    /// <summary>
    /// Flushes the write queue now under the same login rules as the fetch version above.
    /// </summary>
    private static void CompleteUpdates()
    {
        if (IsLoggedIn)
        {
            PerformCompleteUpdates();
        }
        else if (!IsLoggingIn)
        {
            Login(PerformCompleteUpdates);
        }
    }

    /// <summary>
    /// Starts one save per queued bucket. The keys are copied first because the success callback
    /// removes buckets from bucketToUpdate. On failure, or on a synchronous throw, the bucket's
    /// entry stays queued and the next poll retries it.
    /// </summary>
    private static void PerformCompleteUpdates()
    {
        var toProcess = new List<string>(bucketToUpdate.Keys);

        foreach (var bucket in toProcess)
        {
            // A save for this bucket is still in flight from an earlier poll, so the bucket is
            // skipped until that save answers.
            if (bucketsStoring.Contains(bucket))
                continue;
            bucketsStoring.Add(bucket);
            try
            {
                PerformStoreValues(bucketToUpdate[bucket], bucket,
                    () =>
                    {
                        bucketsStoring.Remove(bucket);
                        if (bucketToUpdate.ContainsKey(bucket))
                        {
                            bucketToUpdate.Remove(bucket);
                        }
                    },
                    (e) =>
                    {
                        bucketsStoring.Remove(bucket);
                        Utility.Log.Error("Could not store data due to error " + e.ToString() + "\n");
                    }
                );
            } catch (Exception e) {
                bucketsStoring.Remove(bucket);
                Utility.Log.Error("Could not store data due to error " + e.ToString() + "\n");
            }
        }
    }

    /// <summary>
    /// Sends one query per bucket with waiting callbacks. Each callback list is copied, so
    /// callbacks queued after the query went out are left for a later round. In the reply, Remove
    /// succeeds only for callbacks still queued, so when overlapping polls send two queries for one
    /// bucket, each registration still runs once. For example, with A and B queued, a query copies
    /// [A, B]; C is added before the reply; the reply runs A and B and leaves [C], so the bucket
    /// stays queued.
    /// </summary>
    private static void PerformCompleteFetches()
    {
        var toFetch = new List<KeyValuePair<string, List<FetchCallback>>>(bucketToFetch);    // We cannot directly iterator because it may be updated during iteration

        foreach (var item in toFetch)
        {
            string bucket = item.Key;
            var actions = new List<FetchCallback>(item.Value);

            RecallValues(bucket, 
                (data) => 
                {
                    if (bucketToFetch.ContainsKey(bucket))
                    {
                        foreach(var action in actions)
                        { 
                            if (bucketToFetch[bucket].Remove(action))
                                action(data);
                        }
                        // The bucket is dropped only when no callbacks remain, which keeps
                        // HasFetches true for any callbacks added in the meantime.
                        if (bucketToFetch[bucket].Count == 0)
                            bucketToFetch.Remove(bucket);
                    }
                }
            );
        }
    }

    /// <summary>
    /// Finds this device's record in the bucket, or builds a new one tagged with devID when the
    /// query fails or finds nothing. It then copies every key of data onto the record and saves all
    /// fields. Success and failure report only the outcome of the save; a query error is not
    /// reported and leads to a new record instead.
    /// </summary>
    private static void PerformStoreValues(Dictionary<string, object> data, string bucket, Action success = null, Action<Exception> failure = null)
    {
        try
        {
            KiiQuery query = new KiiQuery(KiiClause.Equals("devID", DeviceID));

            KiiUser.CurrentUser.Bucket(bucket).Query(query, (result, e0) =>
            {
                KiiObject kiiObject = null;
                if (e0 != null || result.Count == 0)
                {
                    kiiObject = KiiUser.CurrentUser.Bucket(bucket).NewKiiObject();
                    kiiObject["devID"] = DeviceID;
                }
                else
                    kiiObject = result[0];

                foreach (var item in data)
                    kiiObject[item.Key] = item.Value;

                kiiObject.SaveAllFields(true, (updatedObj, e1) =>
                {
                    if (e1 == null)
                    {
                        if(success != null) success();
                    }
                    else
                    {
                        if (failure != null) failure(e1);
                    }
                });
            });
        } catch(Exception e) {
            if (failure != null) failure(e);
        }
    }

    /// <summary>
    /// Deletes the first record whose devID matches this device. Finding no record counts as
    /// success; query and delete errors are logged and passed to failure.
    /// </summary>
    private static void PerformClear(string bucket, Action success = null, Action<Exception> failure = null)
    {
        try
        {
            KiiQuery query = new KiiQuery(KiiClause.Equals("devID", DeviceID));

            KiiUser.CurrentUser.Bucket(bucket).Query(query, (result, e0) =>
            {
                if (e0 == null)
                {
                    if (result.Count > 0)
                    {
                        KiiObject kiiObject = result[0];

                        kiiObject.Delete((deletedObj, e1) =>
                        {
                            if (e1 == null)
                            {
                                if (success != null) success();
                            }
                            else
                            {
                                Utility.Log.Error("Could not delete entry due to error " + e1.ToString() + "\n");
                                if (failure != null) failure(e1);
                            }
                        });
                    }
                    else
                    {
                        if (success != null) success();
                    }
                }
                else
                {
                    Utility.Log.Error("Could not delete entry due to error " + e0.ToString() + "\n");
                    if (failure != null) failure(e0);
                }
            });
        } catch (Exception e) {
            if (failure != null) failure(e);
        }
    }

    /// <summary>
    /// Copies every field of the record into a new dictionary keyed by field name.
    /// </summary>
    private static Dictionary<string, object> KiiObjectToDictionary(KiiObject obj)
    {
        var data = new Dictionary<string, object>();

        foreach (var key in obj.Keys())
        {
            data[key] = obj[key];
        }

        return data;
    }
}
