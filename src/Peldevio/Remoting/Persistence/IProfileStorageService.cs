using System;
using System.Collections.Generic;
using Peldevio.Remoting.User;

namespace Peldevio.Remoting.Persistence
{
    public interface IProfileStorageService
    {
        Action<IUserModel> OnUserModelChanged { get; set; }

        IUserModel CurrentUser { get; }

        void AttachUserProfile(IUserModel user, Action onComplete, ErrorCallback onError);

        void DetachUserProfile();

        void UpdateUserProfile(string key, object value, Action onComplete, ErrorCallback onError);

        void UpdateUserProfile(Dictionary<string, object> keyValuePairs, Action onComplete, ErrorCallback onError);

        void IncrementUserProfile(string key, object value, Action onComplete, ErrorCallback onError);
    }
}
