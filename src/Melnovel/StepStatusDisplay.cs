/*
 * Shows a step's paywall icon, lock icon and a row of activity progress markers. Awake renders
 * null, so everything stays hidden until a step is given. For an accessible step, StepPhase
 * returns a required count and a completed count: marker i is shown when i is below the first
 * count and filled when it is below the second. For chord change exercises built only from the
 * basic chords in chordRequirements, a chord counts as completed once every chord pair it requires
 * has been practised.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using static Peldevio.ProgressManager;

namespace Melnovel {
    /*
     * <summary>Controls display of step completion state.</summary>
     */
    public class StepStatusDisplay : BasicBehaviour {
        /* Inspector fields. */
        [SerializeField]
        private ActivityCompletionIndicator[] activityCompletionIndicators;
        /// <summary>
        /// Shown only when the step has been purchased but is not yet unlocked.
        /// </summary>
        [SerializeField]
        private GameObject lockedIcon;
        /// <summary>
        /// Shown whenever the step has no access, whatever its lock state.
        /// </summary>
        [SerializeField]
        private GameObject paywallIcon;

        /* Private constructors and initializers. */
        private Dictionary<string, List<string>> chordRequirements = new Dictionary<string, List<string>>() {
            { "D", new List<string>{ "D,A" } },
            { "E", new List<string>{ "E,A", "E,D" } },
            { "Am", new List<string>{ "Am,A", "Am,D", "Am,E" } },
            { "Em", new List<string>{ "Em,A", "Em,D", "Em,E", "Em,Am" } },
            { "Dm", new List<string>{ "Dm,A", "Dm,D", "Dm,E", "Dm,Am", "Dm,Em" } },
            { "G", new List<string>{ "G,A", "G,D", "G,E", "G,Am", "G,Em", "G,Dm" } },
            { "C", new List<string>{ "C,A", "C,D", "C,E", "C,Am", "C,Em", "C,Dm", "C,G" } },
        };

        /// <summary>
        /// Rendering null hides every marker and both icons, so a new display shows nothing before
        /// its first real step.
        /// </summary>
        private void Awake() {
            RenderStep(null);
        }

        /* Private structures. */
        [Serializable]
        public struct ActivityCompletionIndicator {
            public GameObject container;
            public GameObject background;
            public GameObject completed;

            /// <summary>
            /// Visible toggles only the container and leaves the completed and background objects
            /// inside it as they were last set.
            /// </summary>
            public bool Visible {
                get { return container.activeSelf; }
                set { container.SetActive(value); }
            }

            public bool Completed {
                get { return completed.activeSelf; }
                set {
                    // The completed and background objects are always set opposite to each other,
                    // so exactly one of them is active after each assignment.
                    completed.SetActive(value);
                    background.SetActive(!value);
                }
            }
        }

        /* Public methods. */
        public void RenderStep(IStep step) {
            if (step != null) {
                /* In paywall mode to purchase the stage. */
                paywallIcon.SetActive(!step.Access);

                /* Render lock and background icon. */
                lockedIcon.SetActive(step.Access && !step.Unlocked);

                /* Render activity indicators to display progress, but only assuming the step is both
                 * purchased and unlocked. */
                bool accessible = step.Access && step.Unlocked;
                var stepPhase = StepPhase(step);

                for (int i = 0; i != activityCompletionIndicators.Length; ++i) {
                    // Example: with a phase of (4, 1), marker 0 is shown filled, markers 1 to 3
                    // are shown empty and any later markers are hidden. An inaccessible step hides
                    // and empties all markers. Required activities beyond the array length get no
                    // marker.
                    activityCompletionIndicators[i].Visible = accessible && (i < stepPhase.Item1);
                    activityCompletionIndicators[i].Completed = accessible && (i < stepPhase.Item2);
                }
            } else {
                /* Hide everything. */
                for (int i = 0; i < activityCompletionIndicators.Length; ++i) {
                    activityCompletionIndicators[i].Visible = false;
                }
                lockedIcon.SetActive(false);
                paywallIcon.SetActive(false);

                return;
            }
        }

        /* Private members. */
        private Tuple<int, int> StepPhase(IStep step) {
            // Any step that is not a chord change exercise over basic chords reports the scheme's
            // required count and the state's completed count as they are.
            if (!IsBasicChordChangeStep(step)) {
                return new Tuple<int, int>(step.Scheme.RequiredActivityCount, step.State.CompletedActivityCount);
            }
            
            var scheme = step.Scheme as IChordChangeExerciseStep;
            // There is one marker per requirement chord, so the required count is the number of
            // chords, not the number of pairs.
            int requiredActivityCount = scheme.RequirementChords.Count;
            int completedActivityCount = 0;

            foreach (string chord in scheme.RequirementChords) {
                if (!chordRequirements.ContainsKey(chord)) {
                    Debug.LogError("StepStatusDisplay.StepPhase(): CONFIG ERROR: no requirements found for chord " + chord);
                    continue;
                }

                var requirements = chordRequirements[chord];
                bool foundAllRequirements = true;
                
                foreach (var requirement in requirements) {
                    // The requirement and each activity's chords are both sorted before joining,
                    // so the order of chords does not affect the comparison.
                    var sortedRequirement = ",".Join(requirement.Split(",").Sorted());
                    bool foundRequirement = false;

                    foreach (var activity in step.State.CompletedActivities) {
                        string chordChangeString = ",".Join((activity as IChordChangeExerciseActivity)
                            .Chords.Sorted());

                        if (chordChangeString == sortedRequirement) {
                            foundRequirement = true;
                            break;
                        }
                    }

                    // A chord counts only if all of its pairs are found; the first missing pair
                    // stops the search for that chord.
                    if (!foundRequirement) {
                        foundAllRequirements = false;
                        break;
                    }
                }

                // Example: with requirement chords D and E and completed activities on A+D and
                // A+E, D needs only D,A and counts, but E also needs E,D, so the result is (2, 1).
                if (foundAllRequirements) {
                    ++completedActivityCount;
                }
            }

            return new Tuple<int, int>(
                requiredActivityCount,
                completedActivityCount);
        }

        private bool IsBasicChordChangeStep(IStep step) {
            if (!(step.Scheme is IChordChangeExerciseStep)) {
                return false;
            } else {
                var scheme = step.Scheme as IChordChangeExerciseStep;
                
                // A single requirement chord that is not a key of chordRequirements sends the
                // whole step down the generic count path.
                foreach (string chord in scheme.RequirementChords) {
                    if (!IsBasicChord(chord)) return false;
                }

                return true;
            }
        }

        private bool IsBasicChord(string chord) {
            return chordRequirements.ContainsKey(chord);
        }
    }
}
