/*
 * Builds a fixed, in-memory progress scheme of six stages instead of reading serialized data, and
 * passes it to the success callback synchronously. CreateScheme first declares each stage with its
 * child steps held in the stage's Dependencies. It then flattens everything into one list, where
 * every child of stage N depends on stage N-1 and each stage follows its own children. A second
 * pass over that flat list gives every song play step an extra dependency on each chord video
 * lesson whose Chords list contains one of its required chords. The result is thirty steps wrapped
 * in a ProgressScheme.
 */
using System;
using System.Collections.Generic;

using Peldevio;
using Peldevio.Serializer;

namespace Melnovel
{
    /// <summary>
    /// Implements IProgressSchemeDeserializer with no input source, so code that expects a
    /// deserializer can receive this hard-coded scheme instead. Nothing is cached, and every
    /// Deserialize call rebuilds all step objects.
    /// </summary>
    public class TestingProgressSchemeDeserializer : IProgressSchemeDeserializer
    {
        /// <summary>
        /// Runs synchronously: success, if given, is invoked before this method returns. An
        /// exception thrown while building the scheme propagates straight out of this method.
        /// </summary>
        public void Deserialize(Action<IProgressScheme> success, Action<Exception> failure = null, Action<float> progress = null)
        {
            // The scheme is built before success is checked, so a null success still constructs
            // every step and then discards them.
            List<IProgressSchemeStep> steps = CreateScheme();

            if (success != null)
            {
                // Steps receives the flat list itself, ordered children first and then their
                // stage, for each of the six stages in turn.
                var scheme = new ProgressScheme
                {
                    Steps = steps
                };

                // The callback gets new step objects on each call, so changes it makes to steps or
                // their dependencies do not carry over to later Deserialize calls.
                success(scheme);
            }
        }

        /// <summary>
        /// Returns the flat step list in two phases. The first declares stages with their children
        /// and wires each child to the previous stage. The second links song play steps to chord
        /// lessons by chord name. Both phases change the Dependencies of objects created here, so
        /// the order matters: the song pass copies the stage link set by the first phase and then
        /// appends lesson links to it.
        /// </summary>
        private List<IProgressSchemeStep> CreateScheme()
        {
            // At this point each StageStep's Dependencies serves as the container for the steps
            // inside that stage. The flattening loop below reads it to find those children, and it
            // stays as the stage's own dependency list afterward, so a stage depends on all of its
            // children. Every stage's Requirements list is empty.
            var stages = new List<StageStep>()
            {
                new StageStep { Uid = "10", Title = "Stage 1", Requirements = new List<string>
                    {
                    },
                    Dependencies = new List<IProgressSchemeStep>()
                    {
                        new VideoLessonStep
                        {
                            // Stage 1 children end up with an empty dependency list, because the
                            // flattening loop gives index 0 no previous stage. Only song step 31
                            // could gain lesson links, and its chords A and D appear in no
                            // lesson's Chords, so it gets none.
                            Uid = "11",
                            Title = "Watch Intro Video",
                            Description = "Introduction to the learning path",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                        ,
                            VideoId = "intro"
                        }
, new ChordVideoLessonStep
                        {
                            Uid = "122",
                            Title = "Learn the E Chord",
                            Description = "Unlocks E chord",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                        {
                        "mellevel.Subscription",
                        },
                            Chords = new List<string>()
                            {
                                "E"
                            },
                            VideoId = "learn_e"
                        }
, new ChordVideoLessonStep
                        {
                            Uid = "123",
                            Title = "Learn the Am, Dm and Em Chord (fake)",
                            Description = "Unlocks Am, Dm and Em chord",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                        {
                        "mellevel.Subscription",
                        },
                            Chords = new List<string>()
                            {
                                "Am", "Dm", "Em",
                            },
                            VideoId = "learn_am"
                        }
, new ChordVideoLessonStep
                        {
                            Uid = "124",
                            Title = "Learn the G & C Chords",
                            Description = "Unlocks G and C chords",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                        {
                        "mellevel.Subscription",
                        },
                            Chords = new List<string>()
                            {
                                "G", "C"
                            },
                            VideoId = "intro_G_C"
                        }
, new ChordVideoLessonStep
                        {
                            Uid = "125",
                            Title = "Learn the B7 Chord (fake)",
                            Description = "Unlocks B7 chord",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                        {
                        "mellevel.Subscription",
                        },
                            Chords = new List<string>()
                            {
                                "B7"
                            },
                            VideoId = "learn_e"
                        }
                ,
                        new ChordBeatExerciseStep
                        {
                            Uid = "34",
                            Title = "Chord Beat Exercise with G & C",
                            Description = "Pass with 20 or more chord switches",
                            RequiredActivityCount = 13,
                            Requirements = new List<string>(){
                        "mellevel.Subscription",

                            },
                            RequirementChords = new List<string>()
                            {
                                "G", "C"
                            }
                        }
,
                        new SongPlayExerciseStep
                        {
                            Uid = "31",
                            Title = "Play 2 Easy Songs with A & D",
                            Description = "Pass with 2 star or better self assessment",
                            RequiredActivityCount = 2,
                            Requirements = new List<string>(){
                        "mellevel.Subscription",
                    },
                            RequirementChords = new List<string>()
                            {
                                "A", "D"
                            },
                            OptionalChords = new List<string>()
                            {
                                "A", "D"
                            },
                            Categories = new List<string>()
                            {
                                "Stage 1"
                            }
                        }
                    }
                },
                new StageStep { Uid = "20", Title = "Stage 2", Requirements = new List<string>
                    {
                    },
                    Dependencies = new List<IProgressSchemeStep>()
                    {
                        new CapoExerciseStep
                        {
                            // Stage 2 children depend on Stage 1 after flattening. This capo
                            // step's Requirements holds a different string from its siblings;
                            // CapoExerciseStep's completion check does not read Requirements. Song
                            // step 23 requires E, so it also gains lesson 122.
                            Uid = "21",
                            Title = "Practice Capo",
                            Description = "Learn to understand transposing with a capo",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                            {
                                "mellevel.Premium"
                            }
                        },
                        new SongPlayExerciseStep
                        {
                            Uid = "23",
                            Title = "Play 3 Easy Songs with A, D & E",
                            Description = "Pass with 2 star or better self assessment",
                            RequiredActivityCount = 3,
                            Requirements = new List<string>(){
                        "mellevel.Subscription",
                    },
                            RequirementChords = new List<string>()
                            {
                                "E"
                            },
                            OptionalChords = new List<string>()
                            {
                                "A", "D", "E"
                            },
                            Categories = new List<string>()
                            {
                                "Stage 1", "Stage 2"
                            }
                        },
                        new SongPlayExerciseStep
                        {
                            Uid = "25",
                            Title = "Play 3 Easy Songs with C, G",
                            Description = "Pass with 2 star or better self assessment",
                            RequiredActivityCount = 3,
                            Requirements = new List<string>(){
                        "mellevel.Subscription",
                    },
                            RequirementChords = new List<string>()
                            {
                                "C", "G"
                            },
                            OptionalChords = new List<string>()
                            {
                                "A", "D", "E", "Am", "Dm", "Em", "C", "G"
                            },
                            Categories = new List<string>()
                            {
                                "Stage 3"
                            }
                        }
                    }
                },
                new StageStep { Uid = "30", Title = "Stage 3", Requirements = new List<string>
                    {
                    },
                    Dependencies = new List<IProgressSchemeStep>()
                    {
                        new OneMinuteChangesExerciseStep
                        {
                            // Stage 3 children depend on Stage 2. These chord change steps set
                            // RequirementChords only. Those chords are checked against the
                            // activity's chords at completion time, and since these are not song
                            // play steps, the song pass gives them no lesson links.
                            Uid = "32",
                            Title = "One Minute Changes with A, D & E",
                            Description = "Pass with 20 or more chord switches",
                            RequiredActivityCount = 3,
                            Requirements = new List<string>()
                            {
                                "mellevel.Subscription",
                            },
                            RequirementChords = new List<string>()
                            {
                                "D", "E",
                            }
                        },

                        new ChordBeatExerciseStep
                        {
                            Uid = "33",
                            Title = "Chord Beat Exercise with A, D & E",
                            Description = "Pass with 20 or more chord switches",
                            RequiredActivityCount = 3,
                            Requirements = new List<string>(){
                        "mellevel.Subscription",
                    },
                            RequirementChords = new List<string>()
                            {
                                "D", "E"
                            }
                        },

                        new ChordBeatExerciseStep
                        {
                            Uid = "35",
                            Title = "Chord Beat Exercise with learned advanced chords",
                            Description = "Pass with 20 or more chord switches",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>(){
                                "mellevel.Subscription",
                            },
                            RequirementChords = new List<string>()
                            {
                                "C7", "D7", "B7", "Fmaj7"
                            }
                        }
                    }
                },
                new StageStep { Uid = "40", Title = "Stage 4", Requirements = new List<string>
                    {
                    },
                    Dependencies = new List<IProgressSchemeStep>()
                    {
                        new StrummingExerciseStep
                        {
                            // Stage 4 children depend on Stage 3. Strum is stored here, but
                            // StrummingExerciseStep's completion check does not compare it. Song
                            // step 45 requires Am, Dm and Em, all of which appear in lesson 123's
                            // Chords, so the song pass adds that one lesson once even though three
                            // chords match it.
                            Uid = "42",
                            Title = "Old Faithful Strumming",
                            Description = "Learn Old Faithful strumming pattern",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                            {
                                "mellevel.Subscription",
                            },
                            Strum = "strum-8-1"
                        },
                        new CustomSongExerciseStep
                        {
                            Uid = "43",
                            Id = "jamming-exercise-01",
                            Title = "12 Bar Blues Jamming Exercise 1",
                            Description = "Practice 12 bar blues improvisation in A major",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                            {
                                "mellevel.Subscription",
                            }
                        },
                        new SongPlayExerciseStep
                        {
                            Uid = "45",
                            Title = "Play 3 Easy Songs with Am, Dm & Em",
                            Description = "Pass with 2 star or better self assessment",
                            RequiredActivityCount = 3,
                            Requirements = new List<string>(){
                        "mellevel.Subscription",
                    },
                            RequirementChords = new List<string>()
                            {
                                "Am", "Dm", "Em"
                            },
                            OptionalChords = new List<string>()
                            {
                                "A", "D", "E", "Am", "Dm", "Em"
                            },
                            Categories = new List<string>()
                            {
                                "Stage 2"
                            }
                        },
                    }
                },
                new StageStep { Uid = "50", Title = "Stage 5", Requirements = new List<string>
                    {
                    },
                    Dependencies = new List<IProgressSchemeStep>()
                    {
                        new FingerPickingExerciseStep
                        {
                            // Stage 5's five finger picking steps differ only in Pluck.
                            // FingerPickingExerciseStep completes only when the activity's Pluck
                            // string equals this value, so each pattern step is completed by its
                            // own activity.
                            Uid = "51",
                            Title = "Basic Fingerstyle Pattern 1 Exercise",
                            Description = "Learn to pick with fingers",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                            {
                                "mellevel.Subscription",
                            },
                            Pluck = "pluck-4-0"
                        },
                        new FingerPickingExerciseStep
                        {
                            Uid = "52",
                            Title = "Basic Fingerstyle Pattern 2 Exercise",
                            Description = "Learn to pick with fingers",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                            {
                                "mellevel.Subscription",
                            },
                            Pluck = "pluck-4-1"
                        },
                        new FingerPickingExerciseStep
                        {
                            Uid = "53",
                            Title = "Basic Fingerstyle Pattern 3 Exercise",
                            Description = "Learn to pick with fingers",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                            {
                                "mellevel.Subscription",
                            },
                            Pluck = "pluck-6-0"
                        },
                        new FingerPickingExerciseStep
                        {
                            Uid = "54",
                            Title = "Basic Fingerstyle Pattern 4 Exercise",
                            Description = "Learn to pick with fingers",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                            {
                                "mellevel.Subscription",
                            },
                            Pluck = "pluck-8-2"
                        },
                        new FingerPickingExerciseStep
                        {
                            Uid = "55",
                            Title = "Basic Fingerstyle Pattern 5 Exercise",
                            Description = "Learn to pick with fingers",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                            {
                                "mellevel.Subscription",
                            },
                            Pluck = "pluck-8-3"
                        }
                    }
                },

                new StageStep { Uid = "60", Title = "Stage 6", Requirements = new List<string>
                    {
                    },
                    Dependencies = new List<IProgressSchemeStep>()
                    {
                        new CustomSongExerciseStep
                        {
                            // Stage 6 children depend on Stage 5. This Id repeats the value on
                            // step 43, and CustomSongExerciseStep's check does not read Id, so
                            // that check alone cannot tell a result meant for this step from one
                            // meant for step 43. Step 64 needs Fmaj7, which no lesson lists, so it
                            // keeps only the Stage 5 link; step 12 gains lesson 124 through C.
                            Uid = "61",
                            Id = "jamming-exercise-01",
                            Title = "12 Bar Blues Jamming Exercise 2",
                            Description = "Practice 12 bar blues improvisation in E major",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>()
                            {
                                "mellevel.Subscription",
                            }
                        },
                        new SongPlayExerciseStep
                        {
                            Uid = "64",
                            Title = "Play 3 Easy Songs with Fmaj7",
                            Description = "Pass with 2 star or better self assessment",
                            RequiredActivityCount = 3,
                            Requirements = new List<string>(){
                        "mellevel.Subscription",
                    },
                            RequirementChords = new List<string>()
                            {
                                "Fmaj7"
                            },
                            OptionalChords = new List<string>()
                            {
                                "A", "D", "E", "Am", "Dm", "Em", "C", "G", "Fmaj7"
                            },
                            Categories = new List<string>()
                            {
                                "Stage 4"
                            }
                        },
                        new SongPlayExerciseStep
                        {
                            Uid = "12",
                            Title = "Play 1 Easy Song with A & D7 & C",
                            Description = "Pass with 2 star or better self assessment",
                            RequiredActivityCount = 1,
                            Requirements = new List<string>(){
                    },
                            RequirementChords = new List<string>()
                            {
                                "A", "D7", "C"
                            },
                            OptionalChords = new List<string>()
                            {
                                "A", "D7", "C"
                            },
                            Categories = new List<string>()
                            {
                                "Stage 5"
                            }
                        },
                    }
                }
            };

            // The flat output list. Every stage and every child is added exactly once, because
            // each child belongs to one stage only, giving thirty entries.
            List<IProgressSchemeStep> progresSchemeSteps = new List<IProgressSchemeStep>();

            // An index loop rather than foreach, because each child needs stages[i - 1], the stage
            // before the current one.
            for (int i = 0; i < stages.Count; i++)
            {
                // Enumerates the stage's original child list. Reassigning each child's
                // Dependencies below does not change this collection, so the enumeration stays
                // valid.
                foreach (IProgressSchemeStep s in stages[i].Dependencies)
                {
                    // Children are added before their stage, so for each stage the list reads
                    // child, child, and so on, then the stage.
                    progresSchemeSteps.Add(s);
                    // The cast to BasicStep gives access to the Dependencies setter used on the
                    // next line.
                    BasicStep bs = s as BasicStep;
                    // Replaces whatever the child had with exactly one link to the previous stage,
                    // or with no links in stage 1. For example, step 32 at index 2 ends up
                    // depending only on Stage 2 (Uid 20), which itself depends on its own
                    // children, so the stages form a chain.
                    bs.Dependencies = (i > 0) ? new List<IProgressSchemeStep>() { stages[i - 1] } : new List<IProgressSchemeStep>();
                }
                // The stage is added after its children and keeps its Dependencies unchanged, so
                // it still depends on all of them.
                progresSchemeSteps.Add(stages[i]);
            }

            // The second pass must run after the first, because it starts from the previous-stage
            // link that pass assigned. It also needs the complete list so that it can find lessons
            // anywhere in it.
            foreach (IProgressSchemeStep step in progresSchemeSteps)
            {
                // Only song play steps get lesson links. Chord change steps with
                // RequirementChords, such as step 34, are left alone.
                if (step is ISongPlayExerciseStep)
                {
                    // Copies the existing links into a new list, which replaces the old one after
                    // the scan, so the previous-stage link stays first.
                    List<IProgressSchemeStep> songDependencies = new List<IProgressSchemeStep>(step.Dependencies);
                    // Scans the whole list, so a lesson's position relative to the song step does
                    // not matter; all lessons here sit in Stage 1.
                    foreach (IProgressSchemeStep dependency in progresSchemeSteps)
                    {
                        if (dependency is IChordVideoLessonStep)
                        {
                            // RequirementChords is read, not OptionalChords, so only required
                            // chords create lesson links.
                            foreach (string chordCode in (step as ISongPlayExerciseStep).RequirementChords)
                            {
                                // Lesson chords are matched by exact string Contains, so "Am" does
                                // not match "A". The Contains check on songDependencies keeps one
                                // link per lesson: for step 25, C matches lesson 124 and adds it,
                                // then G matches the same lesson and is skipped.
                                if ((dependency as IChordVideoLessonStep).Chords.Contains(chordCode) && !songDependencies.Contains(dependency))
                                {
                                    // Logs one line per added link, for example lesson 122 for
                                    // step 23 because both involve E.
                                    Utility.Log.Message("Add dependency '" + dependency.Title + "' (" + dependency.Uid + ") for step '" + step.Title + "' (" + step.Uid + ")");
                                    songDependencies.Add(dependency);
                                }
                            }
                        }
                    }
                    (step as BasicStep).Dependencies = songDependencies;
                }
            }

            // Callers receive the thirty steps in child-before-stage order; the dependencies live
            // on the step objects, not in this ordering.
            return progresSchemeSteps;
        }

        /// <summary>
        /// A minimal IProgressScheme holder. It is private, so only this deserializer creates it
        /// and callers see it only through the interface.
        /// </summary>
        private class ProgressScheme : IProgressScheme
        {
            public IList<IProgressSchemeStep> Steps { get; set; }
        }
    }
}
