/*
 * Closed, Serializable subclasses of UnityEvent<T>, one for each payload type passed between
 * components. Unity's serializer does not store generic UnityEvent<T> fields directly. Components
 * therefore declare fields of these types to get serialized events that can be edited in the
 * inspector, such as MultiToggle.onSelected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Peldevio {
  /// <summary>
  /// A new payload type needs another empty subclass with Serializable, or its fields will not
  /// appear in the inspector.
  /// </summary>
  [Serializable]
  public class UnityEventWithInt : UnityEvent<int> {}
  [Serializable]
  public class UnityEventWithBool : UnityEvent<bool> {}
  [Serializable]
  public class UnityEventWithFloat : UnityEvent<float> {}
  [Serializable]
  public class UnityEventWithString : UnityEvent<string> {}
  [Serializable]
  public class UnityEventWithStringList : UnityEvent<IList<string>> {}
  [Serializable]
  public class UnityEventWithColor : UnityEvent<Color> {}
  [Serializable]
  public class UnityEventWithSprite : UnityEvent<Sprite> {}
  [Serializable]
  public class UnityEventWithView : UnityEvent<View> {}
  [Serializable]
  public class UnityEventWithSong : UnityEvent<Song> {}
  [Serializable]
  public class UnityEventWithStrum : UnityEvent<Strum> {}
  [Serializable]
  public class UnityEventWithStrumPracticeConfig : UnityEvent<StrumPracticeController.Config> {}
  [Serializable]
  public class UnityEventWithActivity : UnityEvent<Activity.IActivity> {}
  [Serializable]
  public class UnityEventWithActivities : UnityEvent<IList<Activity.IActivity>> {}
  [Serializable]
  public class UnityEventWithProgressPathStep : UnityEvent<IProgressPathStep> {}
  [Serializable]
  public class UnityEventWithProgressStep : UnityEvent<ProgressManager.IStep> {}

  [Serializable]
  public class UnityEventWithSongPlayResult : UnityEvent<SongPlayResult.IResult> {}

  [Serializable]
  public class UnityEventWithChordPracticeResult : UnityEvent<ChordPracticeResult.IResult> {}

  [Serializable]
  public class UnityEventWithStrumPracticeResult : UnityEvent<StrumPracticeResult.IResult> {}
}
