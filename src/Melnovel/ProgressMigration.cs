/*
 * Converts a player's legacy lesson progress into a new ProgressPath and
 * ActivityResultHistoryManager. Process compares the path version stored in PlayerPrefs with the
 * presence of legacy progress, loads the progress scheme asynchronously, and runs Migrate as a
 * coroutine that yields between phases. Migrate first repairs the legacy state in place: it works
 * out which stages count as unlocked and completed, force-completes earlier stages and clears
 * later ones. It then replays chord-change, chord-beat, song and other steps as activity results
 * on the new path. On success and on failure alike the stored version is set to current, so
 * NeedsMigration is false afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Peldevio;
using Peldevio.Serializer;
using Peldevio.Activity;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using UnityEngine;

namespace Melnovel {
	public class ProgressMigration : BasicObject {
		/// <summary>
		/// True only when the PlayerPrefs key exists and holds CurrentPathVersion (3); a missing
		/// key or any older value such as 2 gives false. Setting true writes 3, setting false
		/// deletes the key.
		/// </summary>
		public static bool IsCurrentPathVersion {
			get {
				return PlayerPrefs.HasKey (PathVersionPlayerPrefsKey) && PlayerPrefs.GetInt (PathVersionPlayerPrefsKey) == CurrentPathVersion;
			}
			private set {
				if (value) {
					PlayerPrefs.SetInt (PathVersionPlayerPrefsKey, CurrentPathVersion);
				} else {
					PlayerPrefs.DeleteKey (PathVersionPlayerPrefsKey);
				}
			}
		}

		/// <summary>
		/// Migration is needed only when the stored version is not current and legacy progress
		/// exists; a fresh install with no legacy data skips straight to marking the version
		/// current.
		/// </summary>
		private static bool NeedsMigration {
			get {
				return !IsCurrentPathVersion && LegacyProgressState.HasLegacyProgress;
			}
		}

		/// <summary>
		/// The legacy state is snapshotted before the scheme is deserialized, and the coroutine is
		/// started inside the deserialize callback, so Migrate always sees a loaded scheme.
		/// complete receives the migrated path and history on success, and two nulls when migration
		/// fails or is not needed.
		/// </summary>
		public static void Process (IProgressSchemeDeserializer schemeDeserializer, SongCatalog songCatalog, Action<ProgressPath, ActivityResultHistoryManager> complete) {
			Log.Message ("Needs migration " + NeedsMigration + " IsCurrentPathVersion " + IsCurrentPathVersion + " HasLegacyProgress " + LegacyProgressState.HasLegacyProgress);
			if (NeedsMigration) {
				// An empty string is passed where the failure path passes the exception text.
				MigrationCloudLogger.StoreMigrationStartedEvent (SystemInfo.deviceUniqueIdentifier, string.Empty, LegacyProgressState.LegacyProgressData ());
				var state = LegacyProgressState.ProgressPathState ();
				schemeDeserializer.Deserialize ((scheme) => {
					// The first lambda is Migrate's completion callback; the second, passed to
					// StartCoroutine with the enumerator, receives the exception if the coroutine
					// throws.
					CoroutineHostBehaviour.Instance.StartCoroutine (Migrate (state, scheme, songCatalog, (path, manager) => {
						MigrationCloudLogger.StoreMigrationFinishedEvent (SystemInfo.deviceUniqueIdentifier, string.Empty, LegacyProgressState.LegacyProgressData (), true);
						// The "Legacy Version" value is read here, before the version key is
						// overwritten.
						MellevelAnalytics.Instance().MixpanelLogEvent ("Progress Migration", new Dictionary<string, object> {
							{ "Legacy Version", PlayerPrefs.GetInt (PathVersionPlayerPrefsKey) },
							{ "Current Version", CurrentPathVersion },
							{ "Success", true }
						});

						PlayerProfile.SetBool (MigrationSuccessPlayerPrefsKey, true);

						// Marking the version current is what stops NeedsMigration from being true
						// on the next call.
						IsCurrentPathVersion = true;

						if (complete != null) {
							complete (path, manager);
						}
					}), (e) => {
						Log.Error ("Migration failed with exception: " + e.Message);
						MigrationCloudLogger.StoreMigrationFinishedEvent (SystemInfo.deviceUniqueIdentifier, e.ToString (), LegacyProgressState.LegacyProgressData (), false);
						MellevelAnalytics.Instance().MixpanelLogEvent ("Progress Migration Failure", new Dictionary<string, object> {
							{ "Legacy Version", PlayerPrefs.GetInt (PathVersionPlayerPrefsKey) },
							{ "Current Version", CurrentPathVersion },
							{ "Success", false }
						});

						PlayerProfile.SetBool (MigrationSuccessPlayerPrefsKey, false);

						// The version is marked current even after a failure, so a failed
						// migration is recorded once through the success flag and is not attempted
						// again.
						IsCurrentPathVersion = true;

						if (complete != null) {
							complete (null, null);
						}
					});
				});
			} else {
				// No legacy data or already current: the key is written so later checks stay
				// cheap, and callers get nulls to mean nothing was migrated.
				IsCurrentPathVersion = true;

				if (complete != null) {
					complete (null, null);
				}
			}
		}

		/// <summary>
		/// Stress test: each iteration reloads legacy state, randomly clears some steps that have
		/// progress, and runs Migrate to completion. The Random state is logged as JSON first so a
		/// failing run can be reproduced by restoring it.
		/// </summary>
		public static IEnumerator TestMigration (IProgressScheme scheme, SongCatalog songCatalog, int testIterationCount) {
			var seed = UnityEngine.JsonUtility.ToJson (UnityEngine.Random.state);
			Log.Message ("Testing migration: HasLegacyProgress " + LegacyProgressState.HasLegacyProgress + ", random seed " + seed + "...");
			yield return null;
			for (int i = 0; i < testIterationCount; i++) {
				// Each iteration picks a per-step error chance between 2.5% and 5%.
				var errorProbability = UnityEngine.Random.Range (0.025f, 0.05f);
				var errorCount = 0;
				Log.Message ("---------------------------------------------------------------------------------------------------");
				Log.Message ("Migration test " + (i + 1) + "/" + testIterationCount + " error probablity " + errorProbability + " random state " + JsonUtility.ToJson (UnityEngine.Random.state));
				var state = LegacyProgressState.ProgressPathState ();
				foreach (var step in scheme.Steps) {
					if (UnityEngine.Random.Range (0f, 1f) < errorProbability && state.CompletedActivityCountForStep (step) > 0) {
						Log.Message ("Generating error in Stage index " + StageIndexForStep (scheme, step) + " step " + step.Uid + " : " + step.Title);
						// Chord-change steps get a second roll at half that chance, for example
						// 0.02 when errorProbability is 0.04, to clear only their stored results
						// instead of the whole step.
						if (step is IChordChangeExerciseStep && UnityEngine.Random.Range (0f, 1f) < errorProbability / 2f) {
							state.ForceClearResults (step as IChordChangeExerciseStep);
						} else {
							state.ForceClear (step, scheme);
						}
						errorCount++;
					}
				}
				Log.Message ("...generated " + errorCount + " simulated errors...");
				// A null completion discards the result. Draining MoveNext runs all of Migrate
				// within this frame, and the yield afterwards gives one frame per iteration.
				var migrationEnumerator = Migrate (state, scheme, songCatalog, null);
				while (migrationEnumerator.MoveNext ()) {}
				yield return null;
			}
			Log.Message ("...done testing migration.");
		}

		private static IEnumerator Migrate (LegacyProgressState.IProgressPathState state, IProgressScheme scheme, SongCatalog songCatalog, Action<ProgressPath, ActivityResultHistoryManager> complete) {
			Log.Message ("Migrating learning path from version " + LegacyProgressState.PathVersion + " to " + CurrentPathVersion + "...");
			
			// The new path and history manager start empty. The pool shares the history manager
			// and song catalog, so activities handed out below are tied to that history.
			ProgressPath path = new ProgressPath ();
			ActivityResultHistoryManager historyManager = new ActivityResultHistoryManager ();

			var activityPool = new ActivityPool ();
			activityPool.SongPlayActivityPool.SongCatalog = songCatalog;
			activityPool.HistoryManager = historyManager;
			
			yield return null;

			int maxStageIndex = StageCount (scheme) - 1;
			int maxCompletedStageIndex = MaxCompletedStageIndex (scheme, state, NoveltyLessonUids);
			int maxUnlockedStageIndex = LastUnlockedStageIndex (scheme, state, NoveltyLessonUids);
			// Worked example with 5 stages (maxStageIndex 4): maxCompleted 1 and lastUnlocked 1
			// give unlocked max(1, min(2, 4)) = 2 and completed 1. If stage 4 is complete,
			// completed is 4 and unlocked is at least 4. With no completed stage, min(0, 4) = 0,
			// so unlocked equals lastUnlocked.
			int unlockedStageIndex = Math.Max (maxUnlockedStageIndex, Math.Min (maxCompletedStageIndex + 1, maxStageIndex));
			int completedStageIndex = maxCompletedStageIndex == maxStageIndex ? maxStageIndex : unlockedStageIndex - 1;

			yield return null;

			// Force complete special lesson uids
			foreach (var uid in NoveltyLessonUids) {
				var step = StepForUid (scheme, uid);
				if (StageIndexForStep (scheme, step) <= completedStageIndex) {
					state.ForceComplete (step, scheme);
				}
			}

			Log.Message ("Last unlocked stage index is " + unlockedStageIndex + " last completed stage index is " + completedStageIndex);

			// Every stage before the unlocked one is made fully complete, so each of its
			// dependencies reaches its required count even if the legacy data had gaps.
			for (int stageIndex = 0; stageIndex < unlockedStageIndex; stageIndex++) {
				foreach (var step in StageForIndex (scheme, stageIndex).Dependencies) {
					Log.Message ("Stage index " + stageIndex + " dependency " + step.Uid);
					if (state.CompletedActivityCountForStep (step) < step.RequiredActivityCount) {
						state.ForceComplete (step, scheme);
					}
				}
			}

			// Progress in stages past the unlocked one is discarded. Steps in no stage get index
			// equal to the stage count, so they are cleared whenever unlocked is below that count.
			foreach (var step in scheme.Steps) {
				if (state.CompletedActivityCountForStep (step) > 0) {
					var stageIndex = StageIndexForStep (scheme, step);
					if (stageIndex > unlockedStageIndex) {
						state.ForceClear (step, scheme);
					}
				}
			}

			// Clean up sparse progress
			foreach (var step in scheme.Steps) {
				if (state.CompletedActivityCountForStep (step) > 0) {
					foreach (var dependency in step.Dependencies) {
						if (!(dependency is IStageStep) && state.CompletedActivityCountForStep (dependency) < dependency.RequiredActivityCount) {
							state.ForceComplete (dependency, scheme);
						}
					}
				}
			}

			yield return null;

			// Recorded chord-change keys are replayed first with their stored chords-per-minute;
			// the while loop then pads with unused pool activities at 40 cpm until the path count
			// matches the legacy count.
			foreach (var step in Steps<IOneMinuteChangesExerciseStep> (scheme.Steps)) {
				foreach (var key in state.CompletedChordChangeKeysForStep (step)) {
					var exerciseActivity = activityPool.ActivityForKey<IOneMinuteChangesExerciseActivity> (key) as Implementation.ChordChangeExerciseActivity;
						
					exerciseActivity.Result = new Implementation.ChordChangeExerciseActivityResult {
						Timestamp = System.DateTime.Now, Duration = 60f, Configuration = 0, ChordsPerMinute = state.CompletedActivityResultForKey<IOneMinuteChangesExerciseStep> (key)
					};

					path.CompletedActivityForUid (step.Uid, exerciseActivity);
				}

				// Seeded with the recorded keys so padding never reuses an activity already
				// replayed; each padding pick is added as it is used.
				var completedElementKeys = new HashSet<string> (state.CompletedChordChangeKeysForStep (step));

				while (path.StepForUid (step.Uid).CompletedActivityCount < state.CompletedActivityCountForStep (step)) {
					Implementation.ChordChangeExerciseActivity exerciseActivity = null;
					foreach (var activity in activityPool.ActivitiesForStep (step)) {
						if (!completedElementKeys.Contains (activity.Key)) {
							exerciseActivity = activity as Implementation.ChordChangeExerciseActivity;
							break;
						}
					}

					Log.Message ("Step: " + step.Title + " ( " + string.Join (", ", step.RequirementChords) + " ) completed activity: " + exerciseActivity.Key);

					exerciseActivity.Result = new Implementation.ChordChangeExerciseActivityResult {
						Timestamp = System.DateTime.Now, Duration = 60f, Configuration = 0, ChordsPerMinute = 40
					};

					completedElementKeys.Add (exerciseActivity.Key);

					path.CompletedActivityForUid (step.Uid, exerciseActivity);
				}
			}

			yield return null;

			// Same replay-then-pad pattern as above, for chord-beat steps.
			foreach (var step in Steps<IChordBeatExerciseStep> (scheme.Steps)) {
				foreach (var key in state.CompletedChordChangeKeysForStep (step)) {
					var exerciseActivity = activityPool.ActivityForKey<IChordBeatExerciseActivity> (key) as Implementation.ChordChangeExerciseActivity;
					var chordsPerMinute = state.CompletedActivityResultForKey<IChordBeatExerciseStep> (key);
					// Stored tempo picks the configuration: 60 gives 0, 40 gives 1, and any other
					// value, such as 50, gives 2.
					int configuration = chordsPerMinute == 60 ? 0 : chordsPerMinute == 40 ? 1 : 2;
						
					exerciseActivity.Result = new Implementation.ChordChangeExerciseActivityResult {
						Timestamp = System.DateTime.Now, Duration = 60f, Configuration = configuration, ChordsPerMinute = chordsPerMinute
					};

					path.CompletedActivityForUid (step.Uid, exerciseActivity);
				}

				var completedElementKeys = new HashSet<string> (state.CompletedChordChangeKeysForStep (step));

				while (path.StepForUid (step.Uid).CompletedActivityCount < state.CompletedActivityCountForStep (step)) {
					Implementation.ChordChangeExerciseActivity exerciseActivity = null;
					foreach (var activity in activityPool.ActivitiesForStep (step)) {
						if (!completedElementKeys.Contains (activity.Key)) {
							exerciseActivity = activity as Implementation.ChordChangeExerciseActivity;
							break;
						}
					}

					Log.Message ("Step: " + step.Title + " ( " + string.Join (", ", step.RequirementChords) + " ) completed activity: " + exerciseActivity.Key);

					// Padding uses 40 cpm, which matches configuration 1 under the mapping above.
					exerciseActivity.Result = new Implementation.ChordChangeExerciseActivityResult {
						Timestamp = System.DateTime.Now, Duration = 60f, Configuration = 1, ChordsPerMinute = 40
					};

					completedElementKeys.Add (exerciseActivity.Key);

					path.CompletedActivityForUid (step.Uid, exerciseActivity);
				}
			}

			yield return null;
			
			// Only categories whose name starts with "Stage" are indexed; a song listed in several
			// of them keeps the last category seen.
			Dictionary<string, string> songIdToCategory = new Dictionary<string, string> ();
			foreach (var category in songCatalog.Categories) {
				if (category.Name.StartsWith ("Stage")) {
					foreach (var song in category.Songs) {
						songIdToCategory [song.songIdInList] = category.Name;
					}
				}
			}

			yield return null;

			// Songs with an assessment above 1 count as completed and are preferred when choosing
			// which activity stands for a completed slot.
			HashSet<string> completedSongIds = new HashSet<string> ();
			foreach (var songId in state.SongIdToAssessment.Keys) {
				if (state.SongIdToAssessment [songId] > 1) {
					completedSongIds.Add (songId);
				}
			}

			// Shared across all song steps in scheme order, so songs given to an earlier step are
			// ranked lower for later ones.
			HashSet<ISongPlayActivity> assignedActivities = new HashSet<ISongPlayActivity> ();

			// Maps each activity to the last song step with progress whose catalog contains it;
			// used below to place leftover assessments.
			Dictionary<ISongPlayActivity, ISongPlayExerciseStep> activityToStep = new Dictionary<ISongPlayActivity, ISongPlayExerciseStep> ();

			foreach (var step in Steps<ISongPlayExerciseStep> (scheme.Steps)) {
				var activities = new List<ISongPlayActivity> ();
				foreach (var song in SongPlayActivityPool.Songs (songCatalog, step)) {
					var activity = activityPool.ActivityForKey<ISongPlayActivity> (song.songIdInList);
					activities.Add (activity);
					if (state.CompletedActivityCountForStep (step) > 0) {
						activityToStep [activity] = step;
					}
				}

				// Ranking, each level used only to break ties in the one before: completed songs
				// first, then activities not yet assigned, then songs whose Stage category is in
				// the step's categories, then songs containing more of the step's requirement
				// chords. Each comparer returns rhs minus lhs on a bool, so the true side sorts
				// first.
				activities.Sort (new Comparison<ISongPlayActivity> ((lhs, rhs) => {
					if (lhs.Id != rhs.Id) {
						var lhsIdPriority = completedSongIds.Contains (lhs.Id);
						var rhsIdPriority = completedSongIds.Contains (rhs.Id);
						if (lhsIdPriority != rhsIdPriority) {
							return Convert.ToInt32 (rhsIdPriority) - Convert.ToInt32 (lhsIdPriority);
						}
					}

					var lhsUnassignedPriority = !assignedActivities.Contains (lhs);
					var rhsUnassignedPriority = !assignedActivities.Contains (rhs);
					if (lhsUnassignedPriority != rhsUnassignedPriority) {
						return Convert.ToInt32 (rhsUnassignedPriority) - Convert.ToInt32 (lhsUnassignedPriority);
					}

					var lhsCategory = songIdToCategory.ContainsKey (lhs.Id) ? songIdToCategory [lhs.Id] : string.Empty;
					var rhsCategory = songIdToCategory.ContainsKey (rhs.Id) ? songIdToCategory [rhs.Id] : string.Empty;
					if (lhsCategory != rhsCategory) {
						var lhsStepCategoryPriority = step.Categories.Contains (lhsCategory);
						var rhsStepCategoryPriority = step.Categories.Contains (rhsCategory);
						if (lhsStepCategoryPriority != rhsStepCategoryPriority) {
							return Convert.ToInt32 (rhsStepCategoryPriority) - Convert.ToInt32 (lhsStepCategoryPriority);
						}
					}

					var lhsChordCount = 0;
					var rhsChordCount = 0;

					foreach (var chord in step.RequirementChords) {
						if (lhs.Chords.Contains (chord)) {
							lhsChordCount++;
						}
						if (rhs.Chords.Contains (chord)) {
							rhsChordCount++;
						}
					}

					if (lhsChordCount != rhsChordCount) {
						return rhsChordCount - lhsChordCount;
					}

					return 0;
				}));

				// The first N ranked activities, N being the legacy completed count, get results
				// and are recorded on the step. A song with no stored assessment defaults to 3.
				for (int i = 0; i < state.CompletedActivityCountForStep (step); ++i) {
					var activity = activities [i] as Implementation.SongPlayActivity;
					activity.Result = new Implementation.SongPlayActivityResult { Timestamp = System.DateTime.Now, Duration = 60f, Configuration = 0, Assessment = state.SongIdToAssessment.ContainsKey (activity.Id) ? state.SongIdToAssessment [activity.Id] : 3 };
					path.CompletedActivityForUid (step.Uid, activity);

					assignedActivities.Add (activity);
				}
				yield return null;
			}

			yield return null;

			// Remaining assessed songs still get a result. They are added to the path only if they
			// belong to a song step with progress; otherwise only the activity's result is set.
			foreach (var songId in state.SongIdToAssessment.Keys) {
				var activity = activityPool.ActivityForKey<ISongPlayActivity> (songId) as Implementation.SongPlayActivity;
				if (!assignedActivities.Contains (activity)) {
					activity.Result = new Implementation.SongPlayActivityResult { Timestamp = System.DateTime.Now, Duration = 60f, Configuration = 0, Assessment = state.SongIdToAssessment [songId] };
					assignedActivities.Add (activity);
					if (activityToStep.ContainsKey (activity)) {
						path.CompletedActivityForUid (activityToStep [activity].Uid, activity);
					}
				}
			}

			yield return null;
			
			// Steps other than chord-change and song steps are replayed only when the legacy count
			// meets a non-zero requirement. One activity is picked with Any and completed once per
			// recorded completion.
			foreach (var step in scheme.Steps) {
				var requiredActivityCount = step.RequiredActivityCount;
				var completedActivityCount = state.CompletedActivityCountForStep (step);
				
				var isHandled = (step is ChordChangeExerciseStep) || (step is ISongPlayExerciseStep);
				
				bool isCompletable = requiredActivityCount > 0 && !(completedActivityCount < requiredActivityCount);
				
				if (isCompletable && !isHandled) {
					for (int i = 0; i < completedActivityCount; ++i) {
						var activity = activityPool.ActivitiesForStep (step).Any ();
						ActivityCompletion.CompleteActivity (activity);
						path.CompletedActivityForUid (step.Uid, activity);
					}
				}

				// Yielding after each stage step spreads this loop across frames.
				if (step is IStageStep) {
					yield return null;
				}
			}
			
			yield return null;
			
			foreach (var step in scheme.Steps) {
				if (step.RequiredActivityCount > 0) {
					var requiredActivityCount = step.RequiredActivityCount;
					var completedActivityCount = state.CompletedActivityCountForStep (step);
					if (completedActivityCount >= requiredActivityCount) {
						var migratedCompletedActivityCount = path.StepForUid (step.Uid).CompletedActivityCount;
						var migratedRequiredActivityCount = migratedCompletedActivityCount >= step.RequiredActivityCount;
					}
				}
			}
			
			yield return null;

			// complete is null when called from TestMigration, so the result is only delivered
			// from Process.
			if (complete != null) {
				complete (path, historyManager);
			}
			Log.Message ("...done migrating learning path.");
		}

		/// <summary>
		/// Walks stages in order and stops at the first stage that cannot be reached. Only
		/// dependencies with a non-zero requirement that are not ignored are counted; a stage with
		/// none counts as complete because 0 equals 0.
		/// </summary>
		private static int LastUnlockedStageIndex (IProgressScheme scheme, LegacyProgressState.IProgressPathState state, ICollection<string> ignore = null) {
			int stageIndex = 0;
			bool lastWasCompleteEnough = false;
			foreach (var stage in Steps <IStageStep> (scheme.Steps)) {
				int completedCount = 0;
				int partialCount = 0;
				int totalCount = 0;
				foreach (var dependency in stage.Dependencies) {
					if (ignore != null && ignore.Contains (dependency.Uid)) {
						continue;
					}
					if (dependency.RequiredActivityCount > 0) {
						if (state.CompletedActivityCountForStep (dependency) >= dependency.RequiredActivityCount) {
							completedCount++;
						} else if (state.CompletedActivityCountForStep (dependency) > 0) {
							partialCount++;
						}
						totalCount++;
					}
				}
				// A fully complete stage advances the index, plus one more if the previous stage
				// was only complete enough, since that stage did not advance it.
				if (completedCount == totalCount) {
					if (lastWasCompleteEnough) {
						lastWasCompleteEnough = false;
						stageIndex++;
					}
					Log.Message ("Stage index " + stageIndex + " is complete : completed " + completedCount + " partial " + partialCount + " total " + totalCount);
					stageIndex++;
				} else if (completedCount >= totalCount - 2) {
					if (lastWasCompleteEnough) {
						stageIndex++;
					}
					Log.Message ("Stage index " + stageIndex + " is complete enough : completed " + completedCount + " partial " + partialCount + " total " + totalCount);
					lastWasCompleteEnough = true;
				} else if (completedCount + partialCount > 0 && lastWasCompleteEnough) {
					lastWasCompleteEnough = false;
					stageIndex++;
					Log.Message ("Stage index " + stageIndex + " is unlocked : completed " + completedCount + " partial " + partialCount + " total " + totalCount);
				} else {
					break;
				}
				
			}
			Log.Message ("Last unlocked stage index " + stageIndex);
			return stageIndex;
		}

		/// <summary>
		/// Returns the index of the last stage whose counted dependencies all meet their
		/// requirement, even if earlier stages do not, or -1 when none does.
		/// </summary>
		private static int MaxCompletedStageIndex (IProgressScheme scheme, LegacyProgressState.IProgressPathState state, ICollection<string> ignore = null) {
			int stageIndex = 0;
			int maxIndex = -1;
			
			foreach (var stage in Steps <IStageStep> (scheme.Steps)) {
				if (IsCompletedStage (stage, state, ignore)) {
					maxIndex = stageIndex;
				}
				stageIndex++;
			}
			
			Log.Message ("Max completed stage index " + maxIndex);
			return maxIndex;
		}

		/// <summary>
		/// True when every dependency not in ignore has reached its required count.
		/// </summary>
		private static bool IsUnlockedStage (IStageStep step, LegacyProgressState.IProgressPathState state, ICollection<string> ignore = null) {
			foreach (var dependency in step.Dependencies) {
				if (ignore == null || !ignore.Contains (dependency.Uid)) {
					if (state.CompletedActivityCountForStep (dependency) < dependency.RequiredActivityCount) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// True when every dependency not in ignore has reached its required count; a stage with no
		/// dependencies is completed.
		/// </summary>
		private static bool IsCompletedStage (IStageStep step, LegacyProgressState.IProgressPathState state, ICollection<string> ignore = null) {
			foreach (var dependency in step.Dependencies) {
				if (ignore == null || !ignore.Contains (dependency.Uid)) {
					if (state.CompletedActivityCountForStep (dependency) < dependency.RequiredActivityCount) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Index of the first stage listing the step as a dependency; steps in no stage return the
		/// stage count, one past the last index.
		/// </summary>
		private static int StageIndexForStep (IProgressScheme scheme, IProgressSchemeStep step) {
			var stages = new List<IStageStep> (Steps <IStageStep> (scheme.Steps));
			for (int i = 0; i < stages.Count; ++i) {
				if (stages [i].Dependencies.Contains (step)) {
					return i;
				}
			}
			return stages.Count;
		}

		/// <summary>
		/// Counts stage steps in scheme order; returns null when index is negative or not below the
		/// stage count.
		/// </summary>
		private static IStageStep StageForIndex (IProgressScheme scheme, int index) {
			int i = 0;
			foreach (var stage in Steps <IStageStep> (scheme.Steps)) {
				if (i++ == index) {
					return stage;
				}
			}

			return null;
		}

		private static int StageCount (IProgressScheme scheme) {
			return Steps <IStageStep> (scheme.Steps).Count ();
		}
		
		/// <summary>
		/// First step with a matching uid, or null when none matches.
		/// </summary>
		private static IProgressSchemeStep StepForUid (IProgressScheme scheme, string uid) {
			foreach (var step in scheme.Steps) {
				if (step.Uid == uid) {
					return step;
				}
			}
			return null;
		}

		/// <summary>
		/// Lazily filters by type, keeping scheme order; each call re-enumerates the scheme's
		/// steps.
		/// </summary>
		private static IEnumerable<T> Steps<T> (IEnumerable<IProgressSchemeStep> steps) where T : class, IProgressSchemeStep {
			foreach (var step in steps) {
				if (step is T) {
					yield return step as T;
				}
			}
		}
		
		/// <summary>
		/// Written to PlayerPrefs to mark a completed migration.
		/// </summary>
		private const int CurrentPathVersion = 3;
		
		private const int LegacyPathVersion = 2;

		private const string PathVersionPlayerPrefsKey = "MELNOVEL_LESSON_PATH_VERSION";
		
		/// <summary>
		/// Stored through PlayerProfile rather than PlayerPrefs, true after a successful migration
		/// and false after a failed one.
		/// </summary>
		private const string MigrationSuccessPlayerPrefsKey = "ProgressMigrationSuccess";

		/// <summary>
		/// Uids left out of the stage-completion checks in Migrate and then force-completed for
		/// stages counted as completed.
		/// </summary>
		private static readonly List<string> NoveltyLessonUids = new List<string> { "first_stage_complete" };
		
		private static readonly HashSet<string> BasicChords = new HashSet<string> { "A", "D", "E", "Am", "Dm", "Em", "G", "C" };

		/// <summary>
		/// True when every chord given is in BasicChords.
		/// </summary>
		private static bool IsBasicChordChange (IEnumerable<string> chords) {
			return BasicChords.ContainsAll (chords);
		}
	}
}
