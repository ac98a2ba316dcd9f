/*
 * Gives read-only access to the panel's body Text, set in the inspector, so other code can fill in
 * the instructions; the panel keeps no other state.
 */
using Peldevio;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovel
{
    public class ActivityInstructionsPanel : BasicBehaviour
    {
        //---------------------------------------------
        // Inspector-bound fields
        //---------------------------------------------
        #region Inspector-bound fields

        [SerializeField]
        private Text bodyText;

        #endregion


        //---------------------------------------------
        // Accessors
        //---------------------------------------------
        #region Accessors

        public Text BodyText
        {
            get { return bodyText; }
        }

        #endregion
    }
}
