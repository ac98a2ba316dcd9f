/*
 * Serializable data holder carrying a token id, ttl, created value and userId.
 */
using System;

[Serializable]
public class AccessToken
{
    public string id;
    public long ttl;
    public string created;
    public string userId;
}
