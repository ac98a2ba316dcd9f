/*
 * Turns learning-path events into analytics calls. It listens to a progress manager's step and
 * activity events and to each step's completion event, builds a parameter dictionary for each and
 * passes it to RemotingManager.Analytics.Track. Step events are described by ParametersForStep.
 * Activity events are described by ParametersForActivity, which reads the step last selected, so
 * OnSelectedStep must run before any activity event of that step. StageIndexForStep must be set
 * before anything is tracked. The handlers check Enabled before sending, but the editing methods
 * send regardless.
 */
using Peldevio.Activity;
using static Peldevio.ProgressManager;
using Peldevio.Remoting;
using Peldevio.Remoting.Analytics;
using System;
using System.Collections.Generic;
using UnityEngine;
using Peldevio;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using Melnovel.Implementation;
using ProgressManager = Peldevio.ProgressManager;

namespace Melnovel
{

	public class ProgressAnalytics : BasicObject
	{
		private IEnumerable<IStep> steps;
		/// <summary>
		/// Set only by OnSelectedStep; activity parameters and the cancel/locked choice for
		/// performed activities are taken from it.
		/// </summary>
		private IStep currentStep;

		private ProgressManager progressManager;

		private static Peldevio.Utility.Extensions.ToStringConverter<IActivity> activityKeyConverter;
		private static Dictionary<string, int> chordColours;
		private static Dictionary<string, int> difficulties;

		/// <summary>
		/// Tracking is on from construction, so events are sent as soon as handlers are attached.
		/// </summary>
		public ProgressAnalytics()
		{
			Enabled = true;
		}

		public bool Enabled
		{
			get;
			set;
		}
		
		public IEnumerable<IStep> Steps
		{
			get { return steps; }
			// Handlers are removed from the old steps before the new ones get them, so replaced
			// steps stop reporting and reassigning the same collection still leaves one
			// subscription per step. The last step also gets OnCompletedPath, so completing it
			// raises both handlers. A null or empty value attaches nothing.
			set
			{
				if (steps != null)
				{
					foreach (IStep step in steps)
					{
						step.OnCompletedStep -= OnCompletedStep;
					}

					// Guards the Last() call for a sequence with no steps.
					if (!steps.IsEmpty())
					{
						steps.Last().OnCompletedStep -= OnCompletedPath;
					}
				}
				
				steps = value;

				if (steps != null)
				{
					foreach (IStep step in steps)
					{
						step.OnCompletedStep += OnCompletedStep;
					}

					if (!steps.IsEmpty())
					{
						steps.Last().OnCompletedStep += OnCompletedPath;
					}
				}
			}
		}
		
		/// <summary>
		/// Expected to return a zero-based stage index: step labels add one, so index 0 yields
		/// "Stage 1 : title". It is invoked without a null check.
		/// </summary>
		public Func<IStep, int> StageIndexForStep
		{
			get;
			set;
		}

		public ProgressManager ProgressManager
		{
			get { return progressManager; }
			// Same swap pattern as Steps: the three listeners move from the old manager to the new
			// one, and null simply detaches.
			set
			{
				if (progressManager != null)
				{
					progressManager.onSelectedStep.RemoveListener(OnSelectedStep);
					progressManager.onSelectedActivity.RemoveListener(OnSelectedActivity);
					progressManager.onFinishedActivity.RemoveListener(OnFinishedActivity);
				}

				progressManager = value;

				if (progressManager != null)
				{
					progressManager.onSelectedStep.AddListener(OnSelectedStep);
					progressManager.onSelectedActivity.AddListener(OnSelectedActivity);
					progressManager.onFinishedActivity.AddListener(OnFinishedActivity);
				}
			}
		}

		/// <summary>
		/// The editing calls are invoked from outside, all send the event "edit" with edit_type
		/// "learning_path" and differ only in action.
		/// </summary>
		public void OnProgressEditingBegin()
		{
			RemotingManager.Analytics.Track("edit",
				new Dictionary<string, object>
				{
					{ "edit_type", "learning_path" },
					{ "action", "begin" }
				});
		}

		public void OnProgressEditingReset()
		{
			RemotingManager.Analytics.Track("edit",
				new Dictionary<string, object>
				{
					{ "edit_type", "learning_path" },
					{ "action", "reset" }
				});
		}

		/// <summary>
		/// Apply also names the unlocked step by stage, uid and title, so unlockedStep must not be
		/// null.
		/// </summary>
		public void OnProgressEditingApply(IStep unlockedStep)
		{
			RemotingManager.Analytics.Track("edit",
				new Dictionary<string, object>
				{
					{ "edit_type", "learning_path" },
					{ "action", "apply" },
					{ "stage_id", StageIndexForStep(unlockedStep) },
					{ "step_id", unlockedStep.Uid },
					{ "step_title", unlockedStep.Scheme.Title },
				});
		}

		public void OnProgressEditingCancel()
		{
			RemotingManager.Analytics.Track("edit",
				new Dictionary<string, object>
				{
					{ "edit_type", "learning_path" },
					{ "action", "cancel" }
				});
		}
		
		public void OnProgressEditingEnd()
		{
			RemotingManager.Analytics.Track("edit",
				new Dictionary<string, object>
				{
					{ "edit_type", "learning_path" },
					{ "action", "end" }
				});
		}

		/// <summary>
		/// The step is stored before the Enabled check so that later activity events use the right
		/// step even while tracking is off.
		/// </summary>
		private void OnSelectedStep(IStep step)
		{
			currentStep = step;

			if (Enabled)
			{
				// Selecting an unlocked step reports "select", a locked one "locked".
				RemotingManager.Analytics.Track(step.Unlocked ? "select" : "locked", ParametersForStep(step));
			}
		}

		private void OnCompletedStep(IStep step)
		{
			if (Enabled)
			{
				RemotingManager.Analytics.Track("complete", ParametersForStep(step));
			}
		}

		/// <summary>
		/// Reports only steps without access, tagging the step parameters with blocking_reason
		/// "paywall".
		/// </summary>
		public void OnBlockedStep(IStep step)
		{
			if (!step.Access && Enabled)
			{
				Dictionary<string, object> parameters = ParametersForStep(step);
				parameters["blocking_reason"] = "paywall";
				
				RemotingManager.Analytics.Track("blocked", parameters);
			}
		}

		private void OnCompletedPath(IStep step)
		{
			if (Enabled)
			{
			}
		}
		
		/// <summary>
		/// The performed-activity handler is attached whether or not tracking is enabled;
		/// OnFinishedActivity removes it again.
		/// </summary>
		private void OnSelectedActivity(IActivity activity)
		{
			if (Enabled)
			{
				string eventType = "select";
				Dictionary<string, object> parameters = ParametersForActivity(activity);
				RemotingManager.Analytics.Track(eventType, parameters);
			}
			
			activity.OnDidPerformActivity += OnDidPerformActivity;
		}

		private void OnFinishedActivity(IActivity activity)
		{
			activity.OnDidPerformActivity -= OnDidPerformActivity;
		}

		/// <summary>
		/// A non-null Result counts as done and reports "complete"; without one, an unlocked
		/// current step reports "cancel" and a locked one "locked".
		/// </summary>
		private void OnDidPerformActivity(IActivity activity)
		{
			if (Enabled)
			{
				string eventType;

				if (activity.Result != null)
				{
					eventType = "complete";
				}
				else
				{
					eventType = currentStep.Unlocked ? "cancel" : "locked";
				}

				Dictionary<string, object> parameters = ParametersForActivity(activity);

				RemotingManager.Analytics.Track(eventType, parameters);
				
				// Song plays are also passed to SongPlayerAnalytics.Track, after the general
				// event.
				if (activity is ISongPlayActivity)
				{
					SongPlayerAnalytics.Track(activity as ISongPlayActivity);
				}
			}
		}
		
		/// <summary>
		/// Common step parameters; completed_activities joins each completed activity's key in
		/// braces with commas, e.g. keys a and b give "{a},{b}".
		/// </summary>
		private Dictionary<string,object> ParametersForStep(IStep step)
		{
			return new Dictionary<string, object>()
			{
				{ "event_category", "step" },
				{ "event_label", "Stage " + (StageIndexForStep(step) + 1) + " : " + step.Scheme.Title },
				{ "stage_id", StageIndexForStep(step) },
				{ "step_id", step.Uid },
				{ "activity_count", step.State.CompletedActivityCount },
				{ "activity_required_count", step.Scheme.RequiredActivityCount },
				{ "completed_activities", Peldevio.Utility.Extensions.Join<IActivity>(",", step.State.CompletedActivities, activity => "{" + activity.Key + "}") }
			};
		}

		/// <summary>
		/// Works in two passes keyed on the unified activity id: the first describes the activity,
		/// the second adds result fields only when Result is set. An id missing from either switch
		/// throws IncompatibleActivityTypeException, so a new activity type needs a case in both.
		/// </summary>
		private Dictionary<string, object> ParametersForActivity(IActivity activity)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			
			parameters["stage_id"] = StageIndexForStep(currentStep);
			parameters["step_id"] = currentStep.Uid;
			parameters["event_category"] = "activity";

			string id = UnifiedActivityTypes.UnifiedIdForActivity(activity);

			switch (id)
			{
				case "peldevio.activity.SongPlay":
					Song song = (activity as ISongPlayActivity).Song;

					parameters["event_label"] = song.artist + " - " + song.title;
					parameters["activity_type"] = "song_play";
					parameters["activity_id"] = "song_play_" + activity.Key;
					parameters["song_id"] = (activity as ISongPlayActivity).Id;
					parameters["song_title"] = song.title;
					parameters["song_artist"] = song.artist;
					// Scales songLength by the song's bpm over the session's BPM, e.g. length 120
					// at song bpm 100 and session BPM 50 gives 240; a song without tempo reports
					// 0.
					parameters["song_duration"] = song.tempo != null ? song.songLength * song.tempo.bpm / FourChordsAudioSession.Instance.GetBPM() : 0f;
					// Precedence is gift, then free, then preview, otherwise full.
					parameters["song_access"] = (song.isGift ? "gift" : (song.isFree ? "free" : (song.ShouldPreview ? "preview" : "full")));
					parameters["is_cached_song_play"] = song.isCached;
					break;

				case "peldevio.activity.Video":
					
					parameters["event_label"] = currentStep.Scheme.Title;
					parameters["activity_id"] = "video_" + activity.Key;
					// Steps whose scheme is a chord video lesson are reported as chord_video and
					// also carry their chords joined with commas.
					parameters["activity_type"] = currentStep.Scheme is IChordVideoLessonStep ? "chord_video" : "video";
					parameters["video_id"] = (activity as IVideoActivity).Id;

					if (currentStep.Scheme is IChordVideoLessonStep)
					{
						parameters["chords"] = Peldevio.Utility.Extensions.Join<string>(",", (currentStep.Scheme as IChordVideoLessonStep).Chords, null);
					}

					break;

				case "peldevio.activity.CapoExercise":
					
					parameters["event_label"] = currentStep.Scheme.Title;
					parameters["activity_id"] = "capo_exercise";
					parameters["activity_type"] = "capo_exercise";
					break;

				case "peldevio.activity.ChordBeatExercise":
					
					parameters["event_label"] = activity.Title;
					parameters["activity_id"] = "chord_beat_exercise_" + activity.Key;
					parameters["activity_type"] = "chord_beat_exercise";
					parameters["chords"] = Peldevio.Utility.Extensions.Join<string>(",", (activity as IChordChangeExerciseActivity).Chords, null);
					break;

				case "peldevio.activity.CustomSong":
					
					parameters["event_label"] = currentStep.Scheme.Title;
					parameters["activity_id"] = "improvisation_exercise_" + activity.Key;
					parameters["activity_type"] = "improvisation_exercise";
					parameters["song_id"] = (activity as ICustomSongActivity).Id;
					break;

				case "peldevio.activity.FingerPickingExercise":

					parameters["event_label"] = currentStep.Scheme.Title;
					parameters["activity_id"] = "finger_picking_exercise_" + activity.Key;
					parameters["activity_type"] = "finger_picking_exercise";
					parameters["pluck_pattern"] = (activity as IFingerPickingExerciseActivity).Pluck;
					break;

				case "peldevio.activity.StrummingExercise":
					
					parameters["event_label"] = currentStep.Scheme.Title;
					parameters["activity_id"] = "strumming_exercise_" + activity.Key;
					parameters["activity_type"] = "strumming_exercise";
					parameters["strum_name"] = (activity as IStrummingExerciseActivity).Strum.name;
					parameters["strum_id"] = (activity as IStrummingExerciseActivity).Strum.ID;
					break;

				case "peldevio.activity.OneMinuteChangesExercise":

					parameters["event_label"] = activity.Title;
					parameters["activity_id"] = "one_minute_changes_exercise_" + activity.Key;
					parameters["activity_type"] = "one_minute_changes_exercise";
					parameters["chords"] = Peldevio.Utility.Extensions.Join<string>(",", (activity as IChordChangeExerciseActivity).Chords, null);
					break;

				default:
					throw new Peldevio.IncompatibleActivityTypeException() { type = activity.GetType() };
			};

			if (activity.Result != null)
			{
				// Only a DurationActivityResult supplies a duration; any other result reports 0.
				// Mathf.RoundToInt rounds to the nearest whole number, e.g. 12.6 becomes 13.
				float duration = (activity.Result is DurationActivityResult) ? (activity.Result as DurationActivityResult).Duration : 0.0f;
				parameters["activity_duration"] = Mathf.RoundToInt(duration);

				// Results that are not a ConfigurationActivityResult fall back to 0, which
				// ConfigurationToTempoString reports as "normal_tempo".
				int configuration = (activity.Result is ConfigurationActivityResult) ? (activity.Result as ConfigurationActivityResult).Configuration : 0;

				switch (id)
				{
					case "peldevio.activity.SongPlay":
						
						Song song = (activity as ISongPlayActivity).Song;

						// Tempo is derived from the song's bpm and the played configuration; the
						// same result object is read as SongPlayActivityResult and
						// ConfigurationActivityResult.
						parameters["song_play_tempo"] = ActivityPerformerController.TempoForConfiguration(song.tempo.bpm, (activity.Result as SongPlayActivityResult).Configuration);
						parameters["activity_configuration"] = ConfigurationToTempoString((activity.Result as ConfigurationActivityResult).Configuration);
						// The self assessment is sent twice, as activity_score within the stated
						// range 0 to 3 and as assessment_value.
						parameters["activity_score"] = (activity.Result as SongPlayActivityResult).Assessment; //0-3
						parameters["activity_min_score"] = 0;
						parameters["activity_max_score"] = 3;
						parameters["assessment_type"] = "self";
						parameters["assessment_source"] = "learning_path";
						parameters["assessment_value"] = (activity.Result as SongPlayActivityResult).Assessment;
						break;

					case "peldevio.activity.Video":
						//Intentionally left blank
						break;

					case "peldevio.activity.CapoExercise":
						//Intentionally left blank
						break;

					case "peldevio.activity.ChordBeatExercise":
						
						// Chord change exercises report their speed from a
						// ChordChangeExerciseActivityResult.
						parameters["chords_per_minute"] = (activity.Result as ChordChangeExerciseActivityResult).ChordsPerMinute;
						break;

					case "peldevio.activity.CustomSong":
						//Intentionally left blank
						break;

					case "peldevio.activity.FingerPickingExercise":
						
						// Finger picking and strumming report only their tempo setting, from the
						// configuration read above.
						parameters["activity_configuration"] = ConfigurationToTempoString(configuration);
						break;

					case "peldevio.activity.StrummingExercise":
						
						parameters["activity_configuration"] = ConfigurationToTempoString(configuration);
						break;

					case "peldevio.activity.OneMinuteChangesExercise":

						parameters["chords_per_minute"] = (activity.Result as ChordChangeExerciseActivityResult).ChordsPerMinute;
						break;

					default:
						throw new Peldevio.IncompatibleActivityTypeException() { type = activity.GetType() };
				};
			}

			return parameters;
		}

		/// <summary>
		/// Maps 0, 1 and 2 to normal, slow and very slow tempo; any other value, such as 3 or -1,
		/// gives "invalid".
		/// </summary>
		private static string ConfigurationToTempoString(int configuration)
		{
			switch (configuration)
			{
				case 0:
					return "normal_tempo";

				case 1:
					return "slow_tempo";

				case 2:
					return "very_slow_tempo";

				default:
					return "invalid";
			}
		}
	}
}
