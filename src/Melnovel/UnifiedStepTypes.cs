/*
 * Maps learning-path step interfaces to fixed string identifiers and back. The static constructor
 * fills a type-to-identifier table with ten step interfaces and derives the reverse table from it.
 * Lookups by identifier or interface throw when the key is unknown. UnifiedTypeForDerivedType and
 * UnifiedTypeForStep reduce a concrete type or step object to one of those interfaces by testing
 * them in a fixed order, so any implementing type can get an identifier through
 * UnifiedIdForDerivedType.
 */
using System;
using System.Collections.Generic;
using Peldevio;
using Utility.Collections;

namespace Melnovel
{
    public static class UnifiedStepTypes
    {
        #region Step identifiers

        /// <summary>
        /// These strings are the values of the mapping; changing one changes the identifier every
        /// lookup returns and accepts.
        /// </summary>
        public const string StageStepIdentifier = "melnovel.step.Stage";
        public const string CapoExerciseStepIdentifier = "melnovel.step.CapoExercise";
        public const string ChordBeatExerciseStepIdentifier = "melnovel.step.ChordBeatExercise";
        public const string CustomSongExerciseStepIdentifier = "melnovel.step.CustomSongExercise";
        public const string FingerPickingExerciseStepIdentifier = "melnovel.step.FingerPickingExercise";
        public const string OneMinuteChangesExerciseStepIdentifier = "melnovel.step.OneMinuteChangesExercise";
        public const string SongPlayExerciseStepIdentifier = "melnovel.step.SongPlayExercise";
        public const string StrummingExerciseStepIdentifier = "melnovel.step.StrummingExercise";
        public const string VideoStepIdentifier = "melnovel.step.VideoLesson";
        public const string ChordVideoStepIdentifier = "melnovel.step.ChordVideoLesson";
        
        #endregion
        #region Mapping

        /// <summary>
        /// Filled once in the static constructor; the Keys properties below expose the key
        /// collections of these tables.
        /// </summary>
        static readonly Dictionary<Type, string> typeToId;
        static readonly Dictionary<string, Type> idToType;

        public static ICollection<Type> UnifiedTypes
        {
            get { return typeToId.Keys; }
        }

        public static ICollection<string> UnifiedIds
        {
            get { return idToType.Keys; }
        }

        /// <summary>
        /// An unmapped identifier throws IncompatibleStepException rather than returning null, and
        /// a null key makes ContainsKey throw.
        /// </summary>
        public static Type UnifiedTypeForUnifiedId(string str)
        {
            if (idToType.ContainsKey(str))
                return idToType[str];
            throw new IncompatibleStepException();
        }

        /// <summary>
        /// Generic shortcut; e.g. UnifiedId&lt;IStageStep&gt;() returns StageStepIdentifier. Only
        /// the interface types themselves are keys, so a concrete step class throws here and needs
        /// UnifiedIdForDerivedType.
        /// </summary>
        public static string UnifiedId<T>()
        {
            return UnifiedIdForUnifiedType(typeof(T));
        }

        public static string UnifiedIdForUnifiedType(Type type)
        {
            if (typeToId.ContainsKey(type))
                return typeToId[type];
            throw new InvalidStepTypeException { type = type };
        }

        /// <summary>
        /// The first matching interface wins, so a type implementing several step interfaces maps
        /// to the earliest one in this list.
        /// </summary>
        public static Type UnifiedTypeForDerivedType(Type type)
        {
            if (typeof(IStageStep).IsAssignableFrom(type))
                return typeof(IStageStep);
            if (typeof(ICapoExerciseStep).IsAssignableFrom(type))
                return typeof(ICapoExerciseStep);
            if (typeof(IChordBeatExerciseStep).IsAssignableFrom(type))
                return typeof(IChordBeatExerciseStep);
            if (typeof(ICustomSongExerciseStep).IsAssignableFrom(type))
                return typeof(ICustomSongExerciseStep);
            if (typeof(IFingerPickingExerciseStep).IsAssignableFrom(type))
                return typeof(IFingerPickingExerciseStep);
            if (typeof(IOneMinuteChangesExerciseStep).IsAssignableFrom(type))
                return typeof(IOneMinuteChangesExerciseStep);
            if (typeof(ISongPlayExerciseStep).IsAssignableFrom(type))
                return typeof(ISongPlayExerciseStep);
            if (typeof(IStrummingExerciseStep).IsAssignableFrom(type))
                return typeof(IStrummingExerciseStep);
            // Chord video lesson is tested before plain video lesson, so a type implementing both
            // maps to the chord variant.
            if (typeof(IChordVideoLessonStep).IsAssignableFrom(type))
                return typeof(IChordVideoLessonStep);
            if (typeof(IVideoLessonStep).IsAssignableFrom(type))
                return typeof(IVideoLessonStep);
            throw new InvalidStepTypeException { type = type };
        }

        public static string UnifiedIdForDerivedType(Type type)
        {
            return UnifiedIdForUnifiedType(UnifiedTypeForDerivedType(type));
        }

        /// <summary>
        /// Same order as UnifiedTypeForDerivedType, but tested on an instance. An unmatched step,
        /// null included, throws IncompatibleStepException carrying the step.
        /// </summary>
        public static Type UnifiedTypeForStep(IProgressSchemeStep step)
        {
            if (step is IStageStep)
                return typeof(IStageStep);
            if (step is ICapoExerciseStep)
                return typeof(ICapoExerciseStep);
            if (step is IChordBeatExerciseStep)
                return typeof(IChordBeatExerciseStep);
            if (step is ICustomSongExerciseStep)
                return typeof(ICustomSongExerciseStep);
            if (step is IFingerPickingExerciseStep)
                return typeof(IFingerPickingExerciseStep);
            if (step is IOneMinuteChangesExerciseStep)
                return typeof(IOneMinuteChangesExerciseStep);
            if (step is ISongPlayExerciseStep)
                return typeof(ISongPlayExerciseStep);
            if (step is IStrummingExerciseStep)
                return typeof(IStrummingExerciseStep);
            if (step is IChordVideoLessonStep)
                return typeof(IChordVideoLessonStep);
            if (step is IVideoLessonStep)
                return typeof(IVideoLessonStep);
            throw new IncompatibleStepException { step = step };
        }

        #endregion
        #region Static constructor

        static UnifiedStepTypes()
        {
            typeToId = new Dictionary<Type, string>
            {
                { typeof(IStageStep), StageStepIdentifier },
                { typeof(ICapoExerciseStep), CapoExerciseStepIdentifier },
                { typeof(IChordBeatExerciseStep), ChordBeatExerciseStepIdentifier },
                { typeof(ICustomSongExerciseStep), CustomSongExerciseStepIdentifier },
                { typeof(IFingerPickingExerciseStep), FingerPickingExerciseStepIdentifier },
                { typeof(IOneMinuteChangesExerciseStep), OneMinuteChangesExerciseStepIdentifier },
                { typeof(ISongPlayExerciseStep), SongPlayExerciseStepIdentifier },
                { typeof(IStrummingExerciseStep), StrummingExerciseStepIdentifier },
                { typeof(IVideoLessonStep), VideoStepIdentifier },
                { typeof(IChordVideoLessonStep), ChordVideoStepIdentifier }
            };

            // The reverse table is built from the same entries, so both directions agree as long
            // as the ten identifiers stay distinct.
            idToType = typeToId.Reversed();
        }

        #endregion
    }
}
