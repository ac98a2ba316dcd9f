using System;
using Peldevio.Remoting.User;

namespace Peldevio.Remoting.Persistence
{
    public interface IProfileStorageService
    {
        Action<IUserModel> OnUserModelChanged { get; set; }

        void AttachUserProfile(IUserModel user, Action onComplete, ErrorCallback onError);

        void DetachUserProfile();

        void UpdateUserProfile(string key, object value, Action onComplete, ErrorCallback onError);

        void IncrementUserProfile(string key, object value, Action onComplete, ErrorCallback onError);
    }
}
