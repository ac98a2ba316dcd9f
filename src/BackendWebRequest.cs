/*
 * Sends HTTP requests through UnityWebRequest from one persistent component. Instance creates that
 * component on its own GameObject, which is kept across scene loads. GET, POST, PUT and DELETE
 * each build a request, set a JSON Content-Type and then the caller's headers, and run it in a
 * coroutine that hands the finished request to the caller's callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;
using System.Text;

public class BackendWebRequest : MonoBehaviour
{
    public delegate void OnRequestComplete(UnityWebRequest webReq);

    private static BackendWebRequest _instance;
    /// <summary>
    /// Every request gets this header first; a caller header with the same name is set afterwards,
    /// so the caller's value is the one sent.
    /// </summary>
    private static string contentTypeHeaderName = "Content-Type";
    private static string contentType = "application/json";

    /// <summary>
    /// only way to get this class is to use Instance()
    /// </summary>
    private BackendWebRequest()
    {

    }

    /// <summary>
    /// On the first call, creates the component on a new GameObject marked DontDestroyOnLoad, so
    /// running request coroutines are not stopped by a scene change; later calls return the same
    /// component.
    /// </summary>
    public static BackendWebRequest Instance()
    {
        if (_instance == null)
        {
            var instance = new GameObject("BackendWebRequest");
            _instance = instance.AddComponent<BackendWebRequest>();
            DontDestroyOnLoad(instance);
        }

        return _instance;
    }

    /// <summary>
    /// GET request withou authentication
    /// </summary>
    /// <param name="requestUrl">url to request with</param>
    public void GET(string requestUrl, Dictionary<string, string> headers, OnRequestComplete requestComplete)
    {
        // A null headers argument is treated as no extra headers; the other verbs do the same.
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        UnityWebRequest webReq = UnityWebRequest.Get(requestUrl);
        webReq.SetRequestHeader(contentTypeHeaderName, contentType);
        foreach (string headerKey in headers.Keys)
        {
            webReq.SetRequestHeader(headerKey, headers[headerKey]);
        }

        StartCoroutine(Request(webReq, requestComplete));
    }

    /// <summary>
    /// Sends body as UTF-8 bytes; body must not be null, because Encoding.GetBytes throws on a null
    /// string.
    /// </summary>
    public void POST(string requestUrl, Dictionary<string, string> headers, string body, OnRequestComplete requestComplete)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        UnityWebRequest webReq = CreateRawByteWebRequest(requestUrl, "POST", body, headers);

        StartCoroutine(Request(webReq, requestComplete));
    }

    public void PUT(string requestUrl, Dictionary<string, string> headers, string body, OnRequestComplete requestComplete)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        UnityWebRequest webReq = CreateRawByteWebRequest(requestUrl, "PUT", body, headers);
        StartCoroutine(Request(webReq, requestComplete));
    }

    public void DELETE(string requestUrl, Dictionary<string, string> headers, OnRequestComplete requestComplete)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        UnityWebRequest webReq = UnityWebRequest.Delete(requestUrl);
        webReq.SetRequestHeader(contentTypeHeaderName, contentType);

        foreach (string headerKey in headers.Keys)
        {
            webReq.SetRequestHeader(headerKey, headers[headerKey]);
        }

        StartCoroutine(Request(webReq, requestComplete));
    }

    /// <summary>
    /// Builds the request by hand so the JSON string is sent as raw UTF-8 bytes, with a buffer
    /// download handler so the response body can be read in the callback.
    /// </summary>
    private UnityWebRequest CreateRawByteWebRequest(string url, string method, string jsonBody, Dictionary<string, string> headers)
    {
        byte[] rawBody = Encoding.UTF8.GetBytes(jsonBody);
        UnityWebRequest webReq = new UnityWebRequest(url, method);
        webReq.uploadHandler = new UploadHandlerRaw(rawBody);
        webReq.downloadHandler = new DownloadHandlerBuffer();
        webReq.SetRequestHeader(contentTypeHeaderName, contentType);

        foreach (string headerKey in headers.Keys)
        {
            webReq.SetRequestHeader(headerKey, headers[headerKey]);
        }

        return webReq;
    }

    /// <summary>
    /// Waits for the request to finish and then calls requestComplete whether it succeeded or not;
    /// the callback must check the request for errors itself.
    /// </summary>
    private IEnumerator Request(UnityWebRequest webReq, OnRequestComplete requestComplete)
    {
        yield return webReq.Send();

        if (requestComplete != null)
            requestComplete(webReq);

        yield break;
    }
}
