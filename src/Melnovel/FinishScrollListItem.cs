/*
 * Colours a finish item in a scroll list by whether its step is open. Content fading, the main
 * image and two sets of images switch between locked and unlocked colours. A click raises the
 * list's selection event.
 */
using Peldevio;
using static Peldevio.ProgressManager;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovel 
{
    public class FinishScrollListItem : EditableScrollListItem
    {
        [SerializeField]
        CanvasGroup contentCanvasGroup;

        [SerializeField]
        Image mainImage;
        [SerializeField]
        Image[] opaqueImages;
        [SerializeField]
        Image[] transparentImages;

        [SerializeField]
        Color lockedOpaqueColor;
        [SerializeField]
        Color unlockedOpaqueColor;
        [SerializeField]
        Color lockedTransparentColor;
        [SerializeField]
        Color unlockedTransparentColor;

        [SerializeField]
        Color lockedMainImageColor;
        [SerializeField]
        Color unlockedMainImageColor;

        /// <summary>
        /// A locked item shows its content at 30% opacity; the two background alphas are the same.
        /// </summary>
        const float UnlockedLessonContentAlpha = 1f;
        const float LockedLessonContentAlpha = 0.3f;
        const float IncompleteLessonBackgroundAlpha = 0.5f;
        const float CompleteLessonBackgroundAlpha = 0.5f;

        float ContentAlpha
        {
            get
            {
                return contentCanvasGroup.alpha;
            }
            set
            {
                contentCanvasGroup.alpha = value;
            }
        }

        /// <summary>
        /// The editing state is read on each call, so after switching into or out of editing the
        /// item must be drawn again to update.
        /// </summary>
        public void RenderStep(IStep step)
        {

            ContentAlpha = IsEnabled(step) ? UnlockedLessonContentAlpha : LockedLessonContentAlpha;
            mainImage.color = IsEnabled(step) ? unlockedMainImageColor : lockedMainImageColor;
            foreach(var image in opaqueImages)
            {
                image.color = IsEnabled(step) ? unlockedOpaqueColor : lockedOpaqueColor;
            }
            foreach(var image in transparentImages)
            {
                image.color = IsEnabled(step) ? unlockedTransparentColor : lockedTransparentColor;
            }
        }

        public void OnClick()
        {
            if (OnUniformScrollListItemSelected != null)
            {
                OnUniformScrollListItemSelected(this);
            }
        }

        /// <summary>
        /// An item counts as enabled only with access, unlocked, and not in editing mode, so
        /// editing draws every item as locked.
        /// </summary>
        bool IsEnabled(IStep step)
        {
            return step.Access && step.Unlocked && !Editing;
        }
    }
}
