// Stand-in for Firebase Auth: accounts kept in memory; custom tokens name the user id they sign in.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public class Credential
    {
        internal Credential(string email, string password) { Email = email; Password = password; }
        internal string Email { get; }
        internal string Password { get; }
    }

    public static class EmailAuthProvider
    {
        public static Credential GetCredential(string email, string password) => new Credential(email, password);
    }

    public class FirebaseUser
    {
        internal string Password;
        internal FirebaseUser(string userId) { UserId = userId; }
        public string UserId { get; }
        public string Email { get; internal set; }
        public string DisplayName { get; internal set; }

        public Task<FirebaseUser> LinkWithCredentialAsync(Credential credential) => FirebaseAuth.DefaultInstance.Link(this, credential);
    }

    public sealed class FirebaseAuth
    {
        readonly object gate = new object();
        readonly Dictionary<string, FirebaseUser> usersById = new Dictionary<string, FirebaseUser>();
        readonly Dictionary<string, FirebaseUser> usersByEmail = new Dictionary<string, FirebaseUser>(StringComparer.OrdinalIgnoreCase);

        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();
        public FirebaseUser CurrentUser { get; private set; }
        public event EventHandler StateChanged;

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            FirebaseUser user;
            lock (gate)
            {
                if (string.IsNullOrEmpty(email) || !usersByEmail.TryGetValue(email, out user))
                    return FirebaseApp.Fail<FirebaseUser>(14, "There is no user record corresponding to this identifier.");
                if (user.Password != password)
                    return FirebaseApp.Fail<FirebaseUser>(12, "The password is invalid.");
            }
            return SignedIn(user);
        }

        public Task<FirebaseUser> SignInWithCustomTokenAsync(string token)
        {
            if (string.IsNullOrEmpty(token)) return FirebaseApp.Fail<FirebaseUser>(2, "The custom token format is incorrect.");
            FirebaseUser user;
            lock (gate)
                if (!usersById.TryGetValue(token, out user)) usersById[token] = user = new FirebaseUser(token);
            return SignedIn(user);
        }

        public void SignOut()
        {
            if (CurrentUser == null) return;
            CurrentUser = null;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        internal Task<FirebaseUser> Link(FirebaseUser user, Credential credential)
        {
            lock (gate)
            {
                if (string.IsNullOrEmpty(credential.Email) || string.IsNullOrEmpty(credential.Password))
                    return FirebaseApp.Fail<FirebaseUser>(11, "The email address is badly formatted.");
                if (user.Email != null) return FirebaseApp.Fail<FirebaseUser>(9, "User has already been linked to the given provider.");
                if (usersByEmail.ContainsKey(credential.Email))
                    return FirebaseApp.Fail<FirebaseUser>(8, "The email address is already in use by another account.");
                user.Email = credential.Email;
                user.Password = credential.Password;
                usersByEmail[user.Email] = user;
            }
            return Task.FromResult(user);
        }

        Task<FirebaseUser> SignedIn(FirebaseUser user)
        {
            bool changed = CurrentUser != user;
            CurrentUser = user;
            if (changed) StateChanged?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(user);
        }
    }
}
