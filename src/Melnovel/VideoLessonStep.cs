/*
 * A learning-path step completed by watching a video. A result completes it only when the activity
 * is a video activity whose Id equals VideoId and the result is a non-null DurationActivityResult.
 */
using Peldevio;
using Peldevio.Activity;
using UnityEngine;

namespace Melnovel
{
    public class VideoLessonStep : BasicStep, IVideoLessonStep
    {
        public string VideoId { get; set; }

        public override bool IsCompletingActivityResult(IActivity activity, IActivityResult result)
        {
            return
                activity is IVideoActivity &&
                (activity as IVideoActivity).Id == VideoId &&
                result != null &&
                result is DurationActivityResult;
        }
    }
}
