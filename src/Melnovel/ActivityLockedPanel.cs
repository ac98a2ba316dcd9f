/*
 * Builds the explanation shown while a learning-path step is locked. Assigning Step writes the
 * composed sentence straight into the body text. ComposePanelMessage walks the step's dependencies
 * and collects a stage phrase, a generic phrase and the chords of unfinished chord video lessons.
 * The smaller helpers turn these into English, joined with commas and a final "and". A null or
 * unlocked step yields an empty body.
 */
using Peldevio;
using static Peldevio.ProgressManager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility.Collections;

namespace Melnovel
{
    public class ActivityLockedPanel : BasicBehaviour
    {
        //---------------------------------------------
        // Inspector-bound fields
        //---------------------------------------------
        #region Inspector-bound fields

        [SerializeField]
        private Text headerText;

        [SerializeField]
        private Text bodyText;

        IStep step;

        #endregion


        //---------------------------------------------
        // Accessors
        //---------------------------------------------
        #region Accessors

        public Text HeaderText
        {
            get { return headerText; }
        }

        public Text BodyText
        {
            get { return bodyText; }
        }

        public IStep Step
        {
            get { return step; }

            set
            {
                step = value;
                // The body is refreshed only when Step is assigned, so later changes in the step's
                // state show up only after Step is assigned again.
                BodyText.text = ComposePanelMessage(step);
            }
        }

        #endregion


        //---------------------------------------------
        // Helpers
        //--------------------------------------------- 
        #region Precondition message

        static string ComposePanelMessage(IStep step)
        {
            if (step != null && !step.Unlocked)
            {
                // Each matching dependency overwrites these, so only the last unfinished stage
                // title is kept and the generic phrase appears at most once.
                var uncompletedStageMessage = default(string);
                var uncompletedOtherMessage = default(string);
                var chords = new List<string>();

                foreach (var dependency in step.Dependencies)
                {
                    // A dependency counts as outstanding if it is incomplete or still locked
                    // itself.
                    if (!dependency.IsComplete || !dependency.Unlocked)
                    {
                        var dependencyScheme = dependency.Scheme;
                        if (dependencyScheme is IStageStep)
                            uncompletedStageMessage = "complete " + dependencyScheme.Title;
                        else if (dependencyScheme is IChordVideoLessonStep)
                            chords.AddRange((dependencyScheme as IChordVideoLessonStep).Chords);
                        else
                            uncompletedOtherMessage = "complete other lessons";
                    }
                }

                // Parts keep a fixed order: stage, then other lessons, then chords. Example: an
                // unfinished stage titled Basics plus chords G and D gives "This exercise will
                // unlock when you complete Basics and learn the G and D chords on the learning
                // path."
                var messageList = new List<string>();
                if (uncompletedStageMessage != null)
                    messageList.Add(uncompletedStageMessage);
                if (uncompletedOtherMessage != null)
                    messageList.Add(uncompletedOtherMessage);
                if (!chords.IsEmpty())
                    messageList.Add("learn " + ComposeChordPhrase(step, chords));

                return "This " + ComposeExercisePhrase(step) + " will unlock when you " + ComposeListPhrase(messageList) + " on the learning path.";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// For a song step the chords are narrowed to those the song requires, with duplicates
        /// removed by the set and the rest sorted. For other steps they stay in dependency order,
        /// duplicates included.
        /// </summary>
        static string ComposeChordPhrase(IStep step, List<string> chords)
        {
            if (step.Scheme is ISongPlayExerciseStep)
            {
                var chordsSet = new HashSet<string>((step.Scheme as ISongPlayExerciseStep).RequirementChords);
                chordsSet.IntersectWith(chords);
                chords = new List<string>(chordsSet.Sorted());
            }

            if (chords.Count > 1)
                return string.Format("the {0} chords", ComposeListPhrase(chords));
            else if (chords.Count == 1)
                return string.Format("the {0} chord", chords.First());
            else
                return string.Empty;
        }

        static string ComposeExercisePhrase(IStep step)
        {
            if (step.Scheme is ISongPlayExerciseStep)
                return "song";
            else
                return "exercise";
        }

        /// <summary>
        /// Joins items English-style: ["A","B","C"] becomes the first two joined with ", " plus "
        /// and C". One item is returned as is, and an empty list gives an empty string.
        /// </summary>
        static string ComposeListPhrase(List<string> list)
        {
            if (list.Count > 1)
                return Utility.Extensions.Join(", ", list.GetRange(0, list.Count - 1), null) + " and " + list.Last();
            else if (list.Count == 1)
                return list.First();
            else
                return string.Empty;
        }

        #endregion
    }
}
