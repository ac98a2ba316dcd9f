using System;
using UnityEngine;
using Peldevio;
using Peldevio.Remoting.User;

namespace Melnovel.Remoting {
    /**
     * <summary>Factory that creates UserModel objects.</summary>
     */
    public class MelnovelUserModelFactory : UserModelFactory {
        /* Private data. */
        private UserProfileDelegate profileDelegate;
        
        /**
         * <returns>The profile delegate to be used for constructing new UserModel instances.</returns>
         */
        public override IUserProfileDelegate ProfileDelegate {
            get {
                //No profile delegate was created yet. Create it now for the first time if necessary.
                if(profileDelegate == null) {
                    profileDelegate = new UserProfileDelegate();
                }
                
                return profileDelegate;
            }
        }

        /**
         * <summary>Create a user model from a user identity and data.</summary>
         * <returns>The created user model.</returns>
         */
        public override IUserModel CreateUserModel(IUserIdentity identity) {
            try {
                MelnovelUserModel userModel = new MelnovelUserModel() {
                    Identity = identity,
                    ProfileDelegate = ProfileDelegate,
                };
                
                return userModel;
            }
            catch (Exception ex) {
                Debug.LogError(ex);
                throw ex;
            }
        }
    }
}
