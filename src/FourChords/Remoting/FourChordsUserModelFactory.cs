/*
 * Builds FourChordsUserModel instances for a given identity. Every model shares one lazily created
 * profile delegate, so all of them map their revenue through the same object.
 */
using Peldevio.Remoting.User;

using UnityEngine;

using System;

namespace FourChords.Remoting
{
    public class FourChordsUserModelFactory : UserModelFactory
    {
        private UserProfileDelegate profileDelegate;

        public override IUserProfileDelegate ProfileDelegate
        {
            get
            {
                // Created on first access and reused after that, so models made later get the same
                // instance.
                if (profileDelegate == null)
                    profileDelegate = new UserProfileDelegate();

                return profileDelegate;
            }
        }
        
        public override IUserModel CreateUserModel(IUserIdentity identity)
        {
            try
            {
                FourChordsUserModel model = new FourChordsUserModel
                {
                    Identity = identity,
                    ProfileDelegate = ProfileDelegate
                };

                return model;
            }
            catch (Exception e)
            {
                // Logs the failure before passing it on to the caller.
                Debug.LogError(e);
                throw e;
            }
        }
    }
}
