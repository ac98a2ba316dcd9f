// Stand-in for the app's Firebase Functions sign-in function authentication_getToken: answers with a custom token that
// names the uid asked for, or a new anonymous uid when none is given (the Auth stand-in signs in with such tokens).
// The host registers it: FirebaseFunctions.DefaultInstance.Register(SignIn.GetTokenName, SignIn.GetToken).
using System;
using System.Collections.Generic;

namespace Firebase.Functions
{
    public static class SignIn
    {
        public const string GetTokenName = "authentication_getToken";

        public static object GetToken(object data)
        {
            object uid = null;
            (data as IDictionary<string, object>)?.TryGetValue("uid", out uid);
            string id = uid as string;
            return new Dictionary<object, object> { { "token", string.IsNullOrEmpty(id) ? "anonymous-" + Guid.NewGuid().ToString("N") : id } };
        }
    }
}
