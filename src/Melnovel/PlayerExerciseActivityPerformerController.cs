/*
 * Base for performers that play a song through a player controller. On each appearance it applies
 * the player policy, subscribes to model changes and loads a song through the model. The model's
 * callbacks set the current song, build it in the audio session and fire the song events.
 * Configuration choices are tracked as selected versus applied indices, so a choice made during
 * loading is applied once the song arrives.
 */
using System;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Utility;
using UnityEngine;
using UnityEngine.Events;

namespace Melnovel
{
	public abstract class PlayerExerciseActivityPerformerController : ActivityPerformerController
	{
		[SerializeField] private Player.PlayerController player;
		[SerializeField] private Player.PlayerController.PlayerPolicy policy;

		[SerializeField] private PlayerExerciseActivityPerformerModel model;

		protected Player.PlayerController Player
		{
			get { return player; }
		}

		protected PlayerExerciseActivityPerformerModel Model
		{
			get { return model; }
		}

		public override IActivity Activity
		{
			get { return base.Activity; }

			set
			{
				base.Activity = value;

				// Keeps the model pointed at the same activity whenever the activity is replaced.
				Model.Activity = base.Activity;
			}
		}

		[Header("Song events")]
		public UnityEvent onWillLoadSong;
		public UnityEvent onCancelLoadSong;
		public UnityEventWithSong onDidLoadSong;
		public UnityEventWithSong onStartPlayback;
		public UnityEventWithFloat onSongLoadingProgress;

		protected Song CurrentSong { get; set; }

		public override void Perform()
		{
			base.Perform();

			onStartPlayback.Invoke(CurrentSong);

			player.Play();
		}

		public override void Dismiss()
		{
			base.Dismiss();
		}

		public override void WillAppear()
		{
			base.WillAppear();

			player.Policy = policy;

			model.onModelChanged.AddListener(OnModelChanged);

			LoadSong();
		}

		public override void WillDisappear()
		{
			base.WillDisappear();

			model.onModelChanged.RemoveListener(OnModelChanged);
		}

		public override void DidDisappear()
		{
			base.DidDisappear();

			CurrentSong = null;
		}

		public void OnModelChanged()
		{
			ApplyModelConfiguration();
		}

		protected abstract void ApplyModelConfiguration();

		private int selectedConfiguration = 0;
		/// <summary>
		/// -1 means no configuration has been applied to the current song yet.
		/// </summary>
		private int appliedConfiguration = -1;

		protected override void OnConfigurationSelected(int configuration)
		{
			base.OnConfigurationSelected(configuration);

			if (configuration != selectedConfiguration)
			{
				selectedConfiguration = configuration;

				// While loading, the change is only remembered, and the load callback applies it
				// once the song exists.
				if (!Loading)
				{
					OnConfigurationChanged(configuration);
				}
			}
		}

		/// <summary>
		/// Overrides must call this base method, or appliedConfiguration stays stale and the load
		/// callback applies the index again.
		/// </summary>
		protected virtual void OnConfigurationChanged(int configuration)
		{
			Log.Message("Configuration changed " + configuration);
			// Derived classes will add some code here to implement logic.

			appliedConfiguration = configuration;
		}

		protected void RequestSongReload()
		{
			// A reload requested mid-load is dropped rather than queued.
			if (!Loading)
			{
				LoadSong();
			}
		}

		private void LoadSong()
		{
			Loading = true;
			
			OnWillLoadSong();

			onWillLoadSong.Invoke();

			Model.LoadSong(
				song =>
				{
					CurrentSong = song;

					player.Song = CurrentSong;

					try
					{
						FourChordsAudioSession.Instance.createSong(CurrentSong, false);

						// Loading is cleared before the hooks run, so a selection made from this
						// point on is applied directly instead of deferred.
						Loading = false;

						OnDidLoadSong(CurrentSong);

						if (selectedConfiguration != appliedConfiguration)
						{
							OnConfigurationChanged(selectedConfiguration);
						}

						onDidLoadSong.Invoke(song);
					}
					catch (Exception exception)
					{
						// A failure while building the song clears Loading and reports a cancelled
						// load, leaving CurrentSong and player.Song set to that song.
						Debug.LogError(exception);
						Loading = false;
						onCancelLoadSong.Invoke();
					}
				},
				() =>
				{
					Loading = false;
					onCancelLoadSong.Invoke();
				},
				progress =>
				{
					onSongLoadingProgress.Invoke(progress);
				});
		}
		
		protected virtual void OnWillLoadSong()
		{
		}

		protected virtual void OnDidLoadSong(Song song)
		{
		}

		protected void InvalidateConfiguration()
		{
			appliedConfiguration = -1;
		}

		protected static float TempoForConfigurationForSong(int index, Song song)
		{
			return ActivityPerformerController.TempoForConfiguration(song.tempo.bpm, index);
		}
	}
}
