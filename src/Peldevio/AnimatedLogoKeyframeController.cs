/*
 * Animates a logo from keyframes that follow the pagination position, and fades a black image to
 * opaque before raising Proceed. The integer part of activePosition picks two neighbouring
 * keyframes, and the fraction blends them. Proceed fires one further delay after the fade ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace Peldevio
{
    public class AnimatedLogoKeyframeController : MonoBehaviour
    {
        public UnityEvent Proceed;
        #region Public Fields
        /// <summary>
        /// Duration of the fade to black and of the wait before invoking the event
        /// </summary>
        public float delay;

        public Image blackSlab;

        /// <summary>
        /// This Transform will be adjusted with the animation of the logo 
        /// </summary>
        public Transform targetTransform;

        /// <summary>
        /// Key frames for logo animation
        /// </summary>
        public Vector3[] keyFrames;

        /// <summary>
        /// OnboardingPaginationController
        /// </summary>
        public PaginationController paginationController;
        #endregion

        #region Private Fields
        /// <summary>
        /// keyFrames needs one more entry than the highest page index reached.
        /// </summary>
        private int key;
        #endregion

        #region Unity Methods
        private void LateUpdate()
        {
            key = (int)paginationController.activePosition;
            // For example, activePosition 1.25 gives key 1 and a point a quarter of the way from
            // keyFrames[1] to keyFrames[2]. Its x and y set the position, and its z sets a uniform
            // scale.
            var value = Vector3.Lerp(keyFrames[key], keyFrames[key + 1], paginationController.activePosition - key);

            //positionController
            targetTransform.localPosition = (Vector2)value;

            //scaleController
            targetTransform.localScale = value.z * Vector3.one;
        }
        #endregion

        #region Public Methods
        public void StartTransition()
        {
            StartCoroutine("FadeToBlack");
        }
        public IEnumerator FadeToBlack()
        {
            float elapsedTime = 0;
            Color tempColor;
            while (elapsedTime < delay)
            {
                tempColor = blackSlab.color;
                // Alpha rises linearly with elapsed time. The later set to 1 covers the last
                // frame, where elapsed time has already passed delay.
                tempColor.a = elapsedTime / delay;
                blackSlab.color = tempColor;
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            tempColor = blackSlab.color;
            tempColor.a = 1f;
            blackSlab.color = tempColor;
            yield return new WaitForSeconds(delay);

            Proceed.Invoke();

        }
        #endregion
    }
}
