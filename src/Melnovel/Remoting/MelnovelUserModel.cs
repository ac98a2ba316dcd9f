/*
 * Extends the user model with a float revenue property and keeps it mapped to the
 * app_melnovel/revenue field of whichever profile delegate is set.
 */
using Peldevio;
using Peldevio.Remoting;
using Peldevio.Remoting.Analytics;
using Peldevio.Remoting.User;
using System;
using UnityEngine;

namespace Melnovel.Remoting {
    /**
     * <summary>Data model for a user.</summary>
     */
    public class MelnovelUserModel : UserModel, IMelnovelUserModel {
        /* Public properties. */
        private UserProperty<float> revenue = new UserProperty<float>();

        /**
         * <returns>Registered user's revenue.</returns>
         */
        public override UserProperty<float> Revenue { get { return revenue; } }

        /**
         * <summary>Delegate for profile data.</summary>
         */
        public override IUserProfileDelegate ProfileDelegate {
            get { return base.ProfileDelegate; }
            set {
                // Assigning the same delegate again does nothing, so the mapping is never added
                // twice; a new delegate takes over from the old one's mapping, starting from 0.
                if (value != base.ProfileDelegate) {
                    if (base.ProfileDelegate != null) {
                        base.ProfileDelegate.RemovePropertyMapping(this, Revenue);
                    }

                    base.ProfileDelegate = value;

                    if (base.ProfileDelegate != null) {
                        base.ProfileDelegate.AddPropertyMapping(this, "app_melnovel/revenue", Revenue, 0.0f);
                    }
                }
            }
        }

        /* Constructor. */
        public MelnovelUserModel() {
            // The revenue property reports back to this model.
            revenue.PropertyDelegate = this;
        }
    }
}
