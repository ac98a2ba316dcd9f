/*
 * Turns its own object off in Awake and offers testing actions for trial, premium, preferences,
 * sign-out, A/B group and price group. Each action only logs the same warning that testing needs
 * debug mode and changes no state.
 */
using UnityEngine;

namespace Utility {
    public class UserPrivilegesTesting : MonoBehaviour {
        /// <summary>
        /// Runs at load, so the object stays inactive, though its public methods can still be
        /// called through a reference.
        /// </summary>
        void Awake ()
        {
            gameObject.SetActive(false);
        }

        public void SimulateGuitarCode (float duration = 1.0f)
        {
            Log.Warning("Testing only enabled in debug mode.");
        }

        public void ResetGuitarCode()
        {
            Log.Warning("Testing only enabled in debug mode.");
        }

		public void EnablePremium(float minutes)
		{
			Log.Warning("Testing only enabled in debug mode.");
		}
		
		public void ClearPremium()
		{
			Log.Warning("Testing only enabled in debug mode.");
		}

		public void EnableTrial(float minutes)
		{
			Log.Warning("Testing only enabled in debug mode.");
		}

		public void ClearTrial()
		{
			Log.Warning("Testing only enabled in debug mode.");
		}

		public void ClearAllPlayerPrefs()
		{
			Log.Warning("Testing only enabled in debug mode.");
		}

		public void ResetUserStatus()
		{
			Log.Warning("Testing only enabled in debug mode.");
		}

		public void SignOutRemoting()
		{
			Log.Warning("Testing only enabled in debug mode.");
		}

        public void ClearABTestGroup() 
        {
            Log.Warning("Testing only enabled in debug mode.");
        }

        public void ResetPriceGroup()
        {
            Log.Warning("Testing only enabled in debug mode.");
        }
    }
}
