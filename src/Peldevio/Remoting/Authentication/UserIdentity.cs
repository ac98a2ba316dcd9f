/*
 * Account identity made of a uid and an email, counted as registered once the email is non-empty.
 * Equality compares uid and email by value against any IUserIdentity. The hash treats null fields
 * as empty strings, so equal identities hash alike.
 */
using System;

namespace Peldevio.Remoting.Authentication {
    public class UserIdentity : BasicObject, IUserIdentity, IEquatable<IUserIdentity> {
        public string Uid { get; set; }
        public string Email { get; set; }
        public bool IsRegistered { get { return !string.IsNullOrEmpty(Email); } }        
        
        public override string ToString() {
            return string.Format("[UserIdentity: Email={0}, Uid={1}, IsRegistered={2}]", Email ?? "NULL", Uid ?? "NULL", IsRegistered);
        }

        public override bool Equals(object obj) {
            var nullisInvisible = obj as IUserIdentity;
            return nullisInvisible != null && Equals(nullisInvisible);
        }

        public bool Equals(IUserIdentity rhs) {
            return ReferenceEquals(this, rhs) || ValueEquals(rhs);
        }

        public override int GetHashCode() {
            return (Uid ?? string.Empty).GetHashCode() ^ (Email ?? string.Empty).GetHashCode();
        }
        
        private bool ValueEquals(IUserIdentity rhs) {
            // Example: uid "a" with a null email is not equal to uid "a" with an empty email,
            // though both hash the same.
            return !ReferenceEquals(rhs, null) && Uid == rhs.Uid && Email == rhs.Email;
        }
    }
}
