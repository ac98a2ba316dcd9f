/*
 * Creates Brinotia user models that all share one profile delegate owned by the factory. Each
 * model gets its identity first and then the delegate, which registers its revenue property with
 * that delegate.
 */
using System;
using UnityEngine;
using Peldevio.Remoting.User;

namespace Brinotia.Remoting
{
    public class BrinotiaUserModelFactory : UserModelFactory
    {
        private UserProfileDelegate profileDelegate;

        public override IUserProfileDelegate ProfileDelegate
        {
            get {
                // Created lazily on first read and then reused, so every model from this factory
                // maps into the same delegate.
                if (profileDelegate == null)
                    profileDelegate = new UserProfileDelegate();
                return profileDelegate;
            }
        }

        public override IUserModel CreateUserModel(IUserIdentity identity)
        {
            try
            {
                BrinotiaUserModel model = new BrinotiaUserModel();
                model.Identity = identity;
                // Setting the delegate triggers the revenue mapping in the model's setter.
                model.ProfileDelegate = ProfileDelegate;
                return model;
            }
            catch (System.Exception e)
            {
                // Failures are logged to the Unity console and then thrown again to the caller.
                Debug.LogError(e);
                throw e;
            }
        }
    }
}
