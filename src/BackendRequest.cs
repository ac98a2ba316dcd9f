/*
 * Sends JSON HTTP requests through Unity's WWW class from one persistent, lazily created object,
 * then hands the finished WWW to a callback. PUT and DELETE go out as POST requests with an
 * X-HTTP-Method-Override header naming the intended method, so the server must honour that header.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;
using System.Text;

public class BackendRequest : MonoBehaviour
{
    public delegate void OnRequestComplete(WWW www);
    static string overrideHeaderName = "X-HTTP-Method-Override";
    static string contentTypeHeaderName = "Content-Type";
    static string contentType = "application/json";
    private static BackendRequest _instance;

    private BackendRequest()
    {
    }

    public static BackendRequest Instance()
    {
        if (_instance == null)
        {
            GameObject go = new GameObject();
            _instance = go.AddComponent<BackendRequest>();
            DontDestroyOnLoad(go);
        }

        return _instance;
    }

    public void GET(string requestUrl, Dictionary<string, string> headers, OnRequestComplete requestComplete)
    {
        // A dictionary passed in is modified in place, and Add throws ArgumentException if it
        // already holds either header.
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        headers.Add(overrideHeaderName, "GET");
        headers.Add(contentTypeHeaderName, contentType);
        // With a null body WWW issues a plain GET.
        WWW www = new WWW(requestUrl, null, headers);
        StartCoroutine(Request(www, requestComplete));
    }

    public void POST(string requestUrl, Dictionary<string, string> headers, string body, OnRequestComplete requestComplete)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        headers.Add(contentTypeHeaderName, contentType);
        // A null body throws here, so PUT and DELETE callers must pass a string, even an empty
        // one.
        Byte[] bodyData = Encoding.UTF8.GetBytes(body);
        WWW www = new WWW(requestUrl, bodyData, headers);
        StartCoroutine(Request(www, requestComplete));
    }

    public void PUT(string requestUrl, Dictionary<string, string> headers, string body, OnRequestComplete requestComplete)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        headers.Add(overrideHeaderName, "PUT");
        POST(requestUrl, headers, body, requestComplete);
    }

    public void DELETE(string requestUrl, Dictionary<string, string> headers, string body, OnRequestComplete requestComplete)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        headers.Add(overrideHeaderName, "DELETE");
        POST(requestUrl, headers, body, requestComplete);
    }

    private IEnumerator Request(WWW www, OnRequestComplete requestComplete)
    {
        yield return www;

        if (requestComplete != null) {
			requestComplete(www);
		}

    }
}
