/*
 * Builds a user model that exposes a float revenue property and keeps it registered with whichever
 * profile delegate is assigned. Assigning a new delegate moves the revenue mapping from the old
 * delegate to the new one.
 */
using Peldevio.Remoting.User;

namespace Brinotia.Remoting
{
    public class BrinotiaUserModel : UserModel, IBrinotiaUserModel
    {
        /// <summary>
        /// Backing store for Revenue; its PropertyDelegate is this model, set in the constructor.
        /// </summary>
        UserProperty<float> revenue = new UserProperty<float>();

        public BrinotiaUserModel()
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
                // Assigning the current delegate again does nothing, so the revenue mapping is
                // never added twice to one delegate.
                if (value != ProfileDelegate)
                {
                    // Old and new delegates may each be null; the mapping calls are skipped for a
                    // null side.
                    if (ProfileDelegate != null)
                        ProfileDelegate.RemovePropertyMapping(this, Revenue);
                    base.ProfileDelegate = value;
                    // Registers revenue under the "app_brinotia/revenue" key with 0.0f as its
                    // default.
                    if (ProfileDelegate != null)
                        ProfileDelegate.AddPropertyMapping(this, "app_brinotia/revenue", Revenue, 0.0f);
                }
            }
        }
    }
}
