/*
 * Extends UserModel with a float revenue property and keeps that property registered with
 * whichever profile delegate is assigned. The constructor points the property back at this model.
 * The ProfileDelegate setter removes the mapping from the old delegate, stores the new one, and
 * then maps revenue under a fixed key with a default of 0.
 */
using Peldevio.Remoting;
using Peldevio.Remoting.User;
using UnityEngine;

namespace FourChords.Remoting
{
    public class FourChordsUserModel : UserModel, IFourChordsUserModel
    {
        private UserProperty<float> revenue = new UserProperty<float>();

        public FourChordsUserModel()
        {
            revenue.PropertyDelegate = this;
        }

        public override UserProperty<float> Revenue
        {
            get
            {
                return revenue;
            }
        }

        public override IUserProfileDelegate ProfileDelegate
        {
            get
            {
                return base.ProfileDelegate;
            }

            set
            {
                // Assigning the delegate that is already set does nothing, so the same mapping is
                // never added twice.
                if (value != base.ProfileDelegate)
                {
                    if (base.ProfileDelegate != null)
                        base.ProfileDelegate.RemovePropertyMapping(this, Revenue);

                    base.ProfileDelegate = value;

                    if (base.ProfileDelegate != null)
                        base.ProfileDelegate.AddPropertyMapping(this, "app_fourchords/revenue", Revenue, 0f);
                }
            }
        }
    }
} 
