/*
 * Maps between the eight unified activity interfaces and their string identifiers. The static
 * constructor fills typeToId and derives idToType from it with Reversed, and every lookup goes
 * through these two tables. Activities and concrete types are first narrowed to one interface by a
 * fixed-order chain of type checks, then converted to an id. Unknown activities, types or ids
 * throw the matching exception instead of returning null.
 */
using System;
using System.Collections.Generic;
using Peldevio.Utility.Collections;

namespace Peldevio.Activity {
  public static class UnifiedActivityTypes {
    public const string CapoExerciseActivityIdentifier          = "peldevio.activity.CapoExercise";
    public const string ChordBeatExerciseActivityIdentifier     = "peldevio.activity.ChordBeatExercise";
    public const string CustomSongActivityIdentifier            = "peldevio.activity.CustomSong";
    public const string FingerPickingExerciseActivityIdentifier = "peldevio.activity.FingerPickingExercise";
    public const string OneMinuteChangesExerciseActivityIdentifier = "peldevio.activity.OneMinuteChangesExercise";
    public const string SongPlayActivityIdentifier              = "peldevio.activity.SongPlay";
    public const string StrummingExerciseActivityIdentifier     = "peldevio.activity.StrummingExercise";
    public const string VideoActivityIdentifier                 = "peldevio.activity.Video";

    /// <summary>
    /// Keys are exactly the unified interface types; a concrete class is not a key, so it must go
    /// through the derived-type lookup first.
    /// </summary>
    private static readonly Dictionary<Type, string> typeToId;
    private static readonly Dictionary<string, Type> idToType;

    public static System.Collections.Generic.ICollection<Type> UnifiedTypes {
      get { return typeToId.Keys; }
    }

    public static System.Collections.Generic.ICollection<string> UnifiedIds {
      get { return idToType.Keys; }
    }

    /// <summary>
    /// Checks run in the listed order and the first match wins, so an activity implementing several
    /// interfaces maps to the earliest one. A null activity matches nothing and throws.
    /// </summary>
    public static Type UnifiedTypeForActivity(IActivity activity) {
      if (activity is ICapoExerciseActivity)          { return typeof(ICapoExerciseActivity); }
      if (activity is IChordBeatExerciseActivity)     { return typeof(IChordBeatExerciseActivity); }
      if (activity is ICustomSongActivity)            { return typeof(ICustomSongActivity); }
      if (activity is IFingerPickingExerciseActivity) { return typeof(IFingerPickingExerciseActivity); }
      if (activity is IOneMinuteChangesExerciseActivity) { return typeof(IOneMinuteChangesExerciseActivity); }
      if (activity is ISongPlayActivity)              { return typeof(ISongPlayActivity); }
      if (activity is IStrummingExerciseActivity)     { return typeof(IStrummingExerciseActivity); }
      if (activity is IVideoActivity)                 { return typeof(IVideoActivity); }

      throw new IncompatibleActivityException {
        activity = activity,
      };
    }

    public static string UnifiedIdForActivity(IActivity activity) {
      // Indexing directly works because every type the chain above returns is a key of typeToId.
      return typeToId[UnifiedTypeForActivity(activity)];
    }

    public static Type UnifiedTypeForUnifiedId(string str) {
      // A null id makes ContainsKey throw ArgumentNullException rather than the incompatible-id
      // exception.
      if (idToType.ContainsKey(str)) {
        return idToType[str];
      }
      throw new IncompatibleActivityTypeIdException {
        id = str
      };
    }

    /// <summary>
    /// T must be one of the eight interfaces itself. UnifiedId&lt;IVideoActivity&gt;() returns
    /// VideoActivityIdentifier, but a class implementing IVideoActivity throws; use
    /// UnifiedIdForDerivedType for such classes.
    /// </summary>
    public static string UnifiedId<T>() {
      return UnifiedIdForUnifiedType(typeof(T));
    }

    public static string UnifiedIdForUnifiedType(Type type) {
      if (typeToId.ContainsKey(type)) {
        return typeToId[type];
      }
      throw new IncompatibleActivityTypeException {
        type = type
      };
    }

    /// <summary>
    /// IsAssignableFrom also accepts the interface itself, so this handles both interfaces and
    /// implementing classes, in the same order as UnifiedTypeForActivity.
    /// </summary>
    public static Type UnifiedTypeForDerivedType(Type type) {
      if (typeof(ICapoExerciseActivity).IsAssignableFrom(type))          { return typeof(ICapoExerciseActivity); }
      if (typeof(IChordBeatExerciseActivity).IsAssignableFrom(type))     { return typeof(IChordBeatExerciseActivity); }
      if (typeof(ICustomSongActivity).IsAssignableFrom(type))            { return typeof(ICustomSongActivity); }
      if (typeof(IFingerPickingExerciseActivity).IsAssignableFrom(type)) { return typeof(IFingerPickingExerciseActivity); }
      if (typeof(IOneMinuteChangesExerciseActivity).IsAssignableFrom(type)) { return typeof(IOneMinuteChangesExerciseActivity); }
      if (typeof(ISongPlayActivity).IsAssignableFrom(type))              { return typeof(ISongPlayActivity); }
      if (typeof(IStrummingExerciseActivity).IsAssignableFrom(type))     { return typeof(IStrummingExerciseActivity); }
      if (typeof(IVideoActivity).IsAssignableFrom(type))                 { return typeof(IVideoActivity); }

      throw new IncompatibleActivityTypeException {
        type = type
      };
    }

    /// <summary>
    /// Example: a class implementing ISongPlayActivity resolves to typeof(ISongPlayActivity), then
    /// to SongPlayActivityIdentifier.
    /// </summary>
    public static string UnifiedIdForDerivedType(Type type) {
      return UnifiedIdForUnifiedType(UnifiedTypeForDerivedType(type));
    }

    static UnifiedActivityTypes() {
      typeToId = new Dictionary<Type, string>() {
        { typeof(ICapoExerciseActivity),          CapoExerciseActivityIdentifier },
        { typeof(IChordBeatExerciseActivity),     ChordBeatExerciseActivityIdentifier },
        { typeof(ICustomSongActivity),            CustomSongActivityIdentifier },
        { typeof(IFingerPickingExerciseActivity), FingerPickingExerciseActivityIdentifier },
        { typeof(IOneMinuteChangesExerciseActivity), OneMinuteChangesExerciseActivityIdentifier },
        { typeof(ISongPlayActivity),              SongPlayActivityIdentifier },
        { typeof(IStrummingExerciseActivity),     StrummingExerciseActivityIdentifier },
        { typeof(IVideoActivity),                 VideoActivityIdentifier },
      };

      // Built only after typeToId is complete, so an entry added to the table above also reaches
      // the id lookups.
      idToType = typeToId.Reversed();
    }
  }
}
