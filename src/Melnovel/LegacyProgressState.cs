/*
 * Reads progress saved by an older lesson path and turns it into in-memory state for the current
 * progress scheme. The legacy data comes from LocalData files, one per lesson or exercise type,
 * whose "jsonList" array holds JSON-encoded records. It also uses two PlayerPrefs keys, one for
 * the path version and one for song self-assessments. ProgressPathState reads all of this once
 * into three dictionaries: step uid to lesson state, unified step type to chord-change key to
 * result, and song id to assessment. ProgressPathStateImplementation answers queries from those
 * dictionaries, and its Force methods edit only them. LegacyProgressData dumps the raw sources as
 * text lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Melnovel.Implementation;
using Peldevio;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using SimpleJSON;
using UnityEngine;
using GameObject = UnityEngine.GameObject;
using Object = UnityEngine.Object;

namespace Melnovel
{
    using Utility = Peldevio.Utility;
    public class LegacyProgressState : BasicObject
    {
		public interface IProgressPathState
		{
			Dictionary<string, int> SongIdToAssessment { get; }
			int CompletedActivityCountForStep(IProgressSchemeStep step);
			int CompletedActivityResultForKey<T>(string key);
			IEnumerable<string> CompletedChordChangeKeysForStep(IChordChangeExerciseStep step);
			void ForceComplete(IProgressSchemeStep step, IProgressScheme scheme);
			void ForceClear(IProgressSchemeStep step, IProgressScheme scheme);
			void ForceClearResults(IChordChangeExerciseStep step);
		}
		/// <summary>
		/// Order matters: records store CurrentState as an int, and only 0, which is Done, counts
		/// as complete in UidToState.
		/// </summary>
		enum LegacyLessonState
		{
			Done,
			Open,
			Locked,
			Theory
		}
		/// <summary>
		/// The ids in IgnoreFromOriginalVersion are kept only at this path version; any other
		/// stored version, including the default 0, drops them.
		/// </summary>
		const int LegacyPathVersion = 2;
		const string PathVersionPlayerPrefsKey = "MELNOVEL_LESSON_PATH_VERSION";
		const string SelfAssessmentPlayerPrefsKey = "self_assessed_songs";
		public static bool HasLegacyProgress { get { return LocalData.FileExists("VideoLesson"); } }
		public static int PathVersion { get { return PlayerPrefs.HasKey(PathVersionPlayerPrefsKey) ? PlayerPrefs.GetInt(PathVersionPlayerPrefsKey) : 0; } }
		static readonly List<string> LessonTypes;
		static readonly HashSet<string> IgnoreFromOriginalVersion;

		/// <summary>
		/// Each line is "name:value", and file contents have their newlines removed so that each
		/// file stays on one line. Missing files are left out, so the result always has at least
		/// the Version and SelfAssessment lines.
		/// </summary>
		public static string LegacyProgressData()
		{
			var result = new StringBuilder();
			result.AppendLine($"Version:{PathVersion}");
			result.AppendLine($"SelfAssessment:{PlayerPrefs.GetString(SelfAssessmentPlayerPrefsKey)}");
			var types = new List<string>(LessonTypes);
			// The four exercise result files are not lesson types, but
			// KeyToResultForBasicChordChanges and KeyToResultForAdvancedChordChanges read them, so
			// they are dumped too.
			types.AddRange(new [] { "OneMinuteExercise", "BeatExercise", "Advanced1MinuteChanges", "AdvancedBeatExercise" });
			foreach (var type in types)
			{
				if (LocalData.FileExists(type))
				{
					var content = LocalData.LoadTextFromFile(type).Replace("\n", string.Empty);
					result.AppendLine($"{type}:{content}");
				}
			}
			return result.ToString();
		}
		
		/// <summary>
		/// Each call reads storage again and returns a new snapshot, so later changes to
		/// PlayerPrefs or the files do not reach an earlier one.
		/// </summary>
		public static IProgressPathState ProgressPathState()
		{
			return new ProgressPathStateImplementation {
				UidToState = UidToState(),
				TypeToKeyToResult = TypeToKeyToResult(),
				SongIdToAssessment = SongIdToAssessment()
			};
		}
		class ProgressPathStateImplementation : IProgressPathState
		{
			public Dictionary<string, int> SongIdToAssessment { get; set; }
			public Dictionary<string, LessonState> UidToState { get; set; }
			public Dictionary<Type, Dictionary<string, int>> TypeToKeyToResult { get; set; }
			/// <summary>
			/// An unknown uid gives 0, and a complete step reports its full RequiredActivityCount.
			/// For an incomplete chord-change step the count is the number of stored result keys
			/// that match the step. Any other step uses its saved count, which is playsDone for
			/// song lessons and 0 otherwise.
			/// </summary>
			public int CompletedActivityCountForStep(IProgressSchemeStep step)
			{
				if (UidToState.ContainsKey(step.Uid))
				{
					if (UidToState[step.Uid].isComplete)
						return step.RequiredActivityCount;
					if (step is IChordChangeExerciseStep)
						return CompletedChordChangeKeysForStep(step as IChordChangeExerciseStep).Count();
					return UidToState[step.Uid].completedActivityCount;
				}
				return 0;
			}
			/// <summary>
			/// Throws when either the type or the key has no stored result; there is no default
			/// value.
			/// </summary>
			public int CompletedActivityResultForKey<T>(string key)
			{
				if (HasCompletedActivityResultForKey<T>(key))
				{
					return TypeToKeyToResult[typeof(T)][key];
				}
				throw new Exception("Unsupported type " + typeof(T) + " or key " + key);
			}
			bool HasCompletedActivityResultForKey<T>(string key)
			{
				return TypeToKeyToResult.ContainsKey(typeof(T)) && TypeToKeyToResult[typeof(T)].ContainsKey(key);
			}
			/// <summary>
			/// Because this is an iterator, the exception for an unknown type is raised on the
			/// first enumeration, not when the method is called.
			/// </summary>
			IEnumerable<string> CompletedActivityResultKeysForType(Type type)
			{
				if (TypeToKeyToResult.ContainsKey(type))
				{
					foreach (var key in TypeToKeyToResult[type].Keys)
						yield return key;
				}
				else
				{
					throw new Exception("Unsupported type " + type);
				}
			}
			/// <summary>
			/// A key matches when its chords include at least one requirement chord and every one
			/// of its chords is a requirement or optional chord; break stops a key being yielded
			/// once per requirement chord. With requirement {A} and optional {D, E}: A-D matches,
			/// D-E has no requirement chord, and A-G has a chord outside the step.
			/// </summary>
			public IEnumerable<string> CompletedChordChangeKeysForStep(IChordChangeExerciseStep step)
			{
				var allowedChords = new HashSet<string>(step.OptionalChords);
				allowedChords.UnionWith(step.RequirementChords);
				foreach (var key in CompletedActivityResultKeysForType(UnifiedStepTypes.UnifiedTypeForDerivedType(step.GetType())))
				{
					var chords = ChordChangeExerciseActivity.KeyToChords(key);
					foreach (var requirementChord in step.RequirementChords)
					{
						if (chords.Contains(requirementChord) && allowedChords.ContainsAll(chords))
						{
							yield return key;
							break;
						}
					}
				}
			}
			public void ForceComplete(IProgressSchemeStep step, IProgressScheme scheme)
			{
				UidToState[step.Uid] = new LessonState { isComplete = true, completedActivityCount = step.RequiredActivityCount };
				if (step is IChordChangeExerciseStep)
				{
					var keys = ChordChangeKeysForStep(step as IChordChangeExerciseStep);
					foreach (var key in keys)
					{
						var keyToResult = UnifiedStepTypes.UnifiedTypeForDerivedType(step.GetType());
						// A missing or lower result is set to 20, and a higher existing result is
						// kept.
						if (!TypeToKeyToResult.ContainsKey(keyToResult) || !TypeToKeyToResult[keyToResult].ContainsKey(key) || TypeToKeyToResult[keyToResult][key] < 20)
						{
							TypeToKeyToResult.GetOrDefault(keyToResult)[key] = 20;
						}
					}
				}
			}
			public void ForceClear(IProgressSchemeStep step, IProgressScheme scheme)
			{
				if (step is IChordChangeExerciseStep)
					ForceClearResults(step as IChordChangeExerciseStep);
				UidToState.Remove(step.Uid);
			}
			public void ForceClearResults(IChordChangeExerciseStep step)
			{
				var keyToResult = UnifiedStepTypes.UnifiedTypeForDerivedType(step.GetType());
				// The keys are copied to a list first, because the lazy enumeration walks this
				// same dictionary's Keys, and removing entries during it would invalidate the
				// enumerator.
				var keys = new List<string>(CompletedChordChangeKeysForStep(step));
				foreach (var key in keys)
				{
					TypeToKeyToResult[keyToResult].Remove(key);
				}
			}
			public struct LessonState
			{
				public bool isComplete;
				public int completedActivityCount;
			}
		}
		static Dictionary<string, ProgressPathStateImplementation.LessonState> UidToState()
		{
			// Ids 40, 42 and 43 are dropped unless the stored path version equals
			// LegacyPathVersion.
			var ignore = PathVersion == LegacyPathVersion ? new HashSet<string>() : IgnoreFromOriginalVersion;
			var result = new Dictionary<string, ProgressPathStateImplementation.LessonState>();
			foreach (var type in LessonTypes)
			{
				var logs = new List<JSONNode>(Load(type));
				foreach (var log in logs)
				{
					var uid = log["id"].Value;
					if (!ignore.Contains(uid))
					{
						// playsDone is read only for SongPlayLesson and CustomSongLesson records;
						// every other type gets 0.
						result[uid] = new ProgressPathStateImplementation.LessonState {
							isComplete = ((LegacyLessonState)(log["CurrentState"].AsInt)) == LegacyLessonState.Done,
							completedActivityCount = type == "SongPlayLesson" || type == "CustomSongLesson" ? log["playsDone"].AsInt : 0
						};
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Each entry is keyed by the unified step type of one of the two chord-change exercises.
		/// Basic results go in first, and advanced results only fill keys that are not yet present,
		/// so on a duplicate key the basic result wins.
		/// </summary>
		static Dictionary<Type, Dictionary<string, int>> TypeToKeyToResult()
		{
			var result = new Dictionary<Type, Dictionary<string, int>>();
			var exercises = new List<string> { nameof(OneMinuteLesson), nameof(BeatLesson) };
			foreach (var exercise in exercises)
			{
				var type = UnifiedStepTypes.UnifiedTypeForUnifiedId(UnifiedIdentifierForLegacyLesson(exercise));
				result[type] = KeyToResultForBasicChordChanges(exercise);
				foreach (var pair in KeyToResultForAdvancedChordChanges(exercise))
				{
					if (!result.ContainsKey(type) || !result[type].ContainsKey(pair.Key))
						result.GetOrDefault(type)[pair.Key] = pair.Value;
						
				}
			}
			return result;
		}
		/// <summary>
		/// The stored string is a flat comma list of song id and number in turn: "s1,3,s2,1" gives
		/// s1 to 3 and s2 to 1. An odd trailing item is ignored, a repeated id keeps its last
		/// value, and a non-numeric value makes int.Parse throw.
		/// </summary>
		static Dictionary<string, int> SongIdToAssessment()
		{
			var result = new Dictionary<string, int>();
			var values = PlayerPrefs.HasKey(SelfAssessmentPlayerPrefsKey) ? PlayerPrefs.GetString(SelfAssessmentPlayerPrefsKey).Split(",") : new List<string>();
			for (int i = 0; i < values.Count / 2; ++i)
			{
				var key = values[2 * i];
				var value = int.Parse(values[2 * i + 1]);
				result[key] = value;
			}
			return result;
		}
		/// <summary>
		/// OneMinuteLesson reads the OneMinuteExercise file, and any other name reads the
		/// BeatExercise file. Each record's row and column chords form the key, a result of 0 is
		/// not stored, and a later record for the same key overwrites an earlier one.
		/// </summary>
		static Dictionary<string, int> KeyToResultForBasicChordChanges(string type)
		{
			var result = new Dictionary<string, int>();
			var exercise = type == nameof(OneMinuteLesson) ? nameof(OneMinuteExercise) : nameof(MatrixDataValue.ExerciseType.BeatExercise);
			foreach (var log in Load(exercise))
			{
				var assessment = log["m_result"].AsInt;
				var firstChord = log["m_row"].Value;
				var secondChord = log["m_column"].Value;
				var key = ChordChangeExerciseActivity.ChordsToKey(new List<string> { firstChord, secondChord });
				if (assessment != 0)
					result[key] = assessment;
			}
			return result;
		}
		/// <summary>
		/// Works like the basic reader but on the advanced files, where the record's name holds the
		/// chords joined by underscores and the result is in score.
		/// </summary>
		static Dictionary<string, int> KeyToResultForAdvancedChordChanges(string type)
		{
			var result = new Dictionary<string, int>();
			var exercise = type == nameof(OneMinuteLesson) ? nameof(Advanced1MinuteChanges) : nameof(AdvancedBeatExercise);
			foreach (var log in Load(exercise))
			{
				var assessment = log["score"].AsInt;
				var chords = log["name"].Value.Split("_");
				var key = ChordChangeExerciseActivity.ChordsToKey(chords);
				if (assessment != 0)
					result[key] = assessment;
			}
			return result;
		}

		/// <summary>
		/// Yields one key per unordered pair of a requirement chord and a different optional chord.
		/// With requirement {A, D} and optional {A, D}, only the A-D key is yielded, and only once;
		/// a null step yields nothing.
		/// </summary>
		static IEnumerable<string> ChordChangeKeysForStep(IChordChangeExerciseStep step)
		{
			if (step != null)
			{
				var changes = new HashSet<UnorderedPair>();
				foreach (var firstChord in step.RequirementChords)
				{
					foreach (var secondChord in step.OptionalChords)
					{
						if (firstChord != secondChord)
						{
							var change = new UnorderedPair(firstChord, secondChord);
							if (!changes.Contains(change))
							{
								changes.Add(change);
								yield return ChordChangeExerciseActivity.ChordsToKey(new List<string> { change.Item1, change.Item2 });
							}
						}
					}
				}
			}
		}

		static IEnumerable<string> ChordChangeKeysForStep(IChordChangeExerciseStep step, IEnumerable<string> keys)
		{
			var allowedChords = new HashSet<string>(step.OptionalChords);
			allowedChords.UnionWith(step.RequirementChords);
			foreach (var key in keys)
			{
				var chords = ChordChangeExerciseActivity.KeyToChords(key);
				foreach (var requirementChord in step.RequirementChords)
				{
					if (chords.Contains(requirementChord) && allowedChords.ContainsAll(chords))
					{
						yield return key;
						break;
					}
				}
			}
		}

		/// <summary>
		/// A missing file yields nothing. Each array item is itself a JSON string, so it is parsed
		/// a second time into a record.
		/// </summary>
		static IEnumerable<JSONNode> Load(string name)
		{
			if (LocalData.FileExists(name))
			{
				var node = JSONNode.Parse(LocalData.LoadTextFromFile(name));
				var items = node["jsonList"].AsArray;
				for (var i = 0; i < items.Count; ++i)
					yield return JSONNode.Parse(items[i].Value);
			}
		}
		
		/// <summary>
		/// Only the two chord-change lesson names are mapped; any other name throws
		/// InvalidStepTypeException.
		/// </summary>
		static string UnifiedIdentifierForLegacyLesson(string name)
		{
			switch (name)
			{
				case nameof(OneMinuteLesson):
					return "melnovel.step.OneMinuteChangesExercise";
				case nameof(BeatLesson):
					return "melnovel.step.ChordBeatExercise";
				default:
					throw new InvalidStepTypeException();
			}
		}
		/// <summary>
		/// The order of LessonTypes decides which record wins in UidToState when two lesson files
		/// share an id.
		/// </summary>
		static LegacyProgressState()
		{
			LessonTypes = new List<string>
			{
				nameof(BeatLesson),
				nameof(CapoLesson),
				nameof(CustomSongLesson),
				nameof(FingerPickingLesson),
				nameof(OneMinuteLesson),
				nameof(SongPlayLesson),
				nameof(StrummingLesson),
				nameof(TheoryLesson),
				nameof(VideoLesson)
			};
			IgnoreFromOriginalVersion = new HashSet<string>
			{
				"40",
				"42",
				"43"
			};
		}
    }
}
