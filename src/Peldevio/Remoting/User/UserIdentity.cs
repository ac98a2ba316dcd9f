/*
 * Identity value compared by Uid and Email, with null and empty strings counted as equal. The hash
 * code maps both null and empty to the empty string, so identities that compare equal also hash
 * alike. An identity counts as registered once it has a non-empty email.
 */
using System;
using Peldevio.Utility;

namespace Peldevio.Remoting.User
{
	public class UserIdentity : BasicObject, IUserIdentity, IEquatable<IUserIdentity>
	{
		public string Uid { get; set; }

		public string Email { get; set; }

        public bool IsRegistered { 
			get { return !string.IsNullOrEmpty(Email); } 
		}

        public string CommonUserId
        {
            // Empty when there is no Uid; otherwise the Uid passed through the EncryptSHA256
            // extension.
            get { return !string.IsNullOrEmpty(Uid) ? Uid.EncryptSHA256() : String.Empty; }
        }

        public override string ToString()
		{
			return string.Format("[UserIdentity: Email={0}, Uid={1}, IsRegistered={2}]", Email ?? "NULL", Uid ?? "NULL", IsRegistered);
		}

		public override bool Equals(object obj)
		{
			return obj is IUserIdentity && Equals(obj as IUserIdentity);
		}

		public bool Equals(IUserIdentity rhs)
		{
			return ReferenceEquals(this, rhs) || ValueEquals(rhs);
		}

		public override int GetHashCode()
		{
			return (Uid ?? string.Empty).GetHashCode() ^ (Email ?? string.Empty).GetHashCode();
		}

		private bool ValueEquals(IUserIdentity rhs)
		{
			return !ReferenceEquals(rhs, null) && StringEquals(Uid, rhs.Uid) && StringEquals(Email, rhs.Email);
		}

		private static bool StringEquals(string lhs, string rhs)
		{
			return ReferenceEquals(lhs, rhs) || (string.IsNullOrEmpty(lhs) && string.IsNullOrEmpty(rhs)) || lhs == rhs;
		}
	}
}
