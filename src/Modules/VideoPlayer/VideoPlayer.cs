/*
 * Shows a video from a path or URL in a uGUI panel, with loading, paused, replay, error, controls
 * and close-button overlays. Player events, taps and buttons all set the State property, and each
 * real change runs OnStateChanged, which rebuilds the overlays for the new state. Update moves the
 * timeline slider and time label every frame and hides the controls a few seconds after the
 * pointer is released. isPausedByUser records the user's last choice, so playback returns to it
 * once buffering, seeking or a stall ends. Closing stops playback, optionally fades out, then
 * closes the video and destroys this GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using RenderHeads.Media.AVProVideo;
using DG.Tweening;

namespace Modules.VideoPlayer
{
    public class VideoPlayer : Peldevio.BasicUIComponent
    {
        private RectTransform rectTransform;

        // Public properties
        public RectTransform RectTransform
        {
            // Looked up on first access and cached after that.
            get {
                if (rectTransform == null) {
                    rectTransform = GetComponent<RectTransform>();
                }
                return rectTransform;
            }
        }

        // Private variables
        private string lastAbsolutePathOrUrl;
        /// <summary>
        /// Starts as Closed, so setting Closed in Awake is not a change and does not run
        /// OnStateChanged.
        /// </summary>
        private VideoPlayerState _state = VideoPlayerState.Closed;
        private bool isTouchDown =false;
        /// <summary>
        /// Set by Pause and cleared by ResumePlaying and Open; the handlers for the end of
        /// buffering, seeking and stalls read it to pick Paused or Playing.
        /// </summary>
        private bool isPausedByUser = false;
        public MediaPlayer mediaPlayer;
        public DisplayUGUI displayUGUI;
        public GameObject loadingOverlay;
        public GameObject pausedOverlay;
        public GameObject controlsOverlay;
        public GameObject replayOverlay;
        public GameObject errorOverlay;
        public GameObject closeButtonOverlay;
        public Peldevio.UI.Visual.Slider timelineSlider;
        public Canvas fullscreenCanvas;
        public UnityEngine.UI.Button playButton, pauseButton;
        public UnityEngine.UI.Text errorText;
        public UnityEngine.UI.Text timeText;
        public UnityEngine.UI.Text durationText;
        /// <summary>
        /// When true, reaching the end closes and destroys the player instead of showing the replay
        /// overlay.
        /// </summary>
        public bool autoClose = false;
        /// <summary>
        /// When true, the whole player fades in from Start and fades out before it is destroyed on
        /// close, using a CanvasGroup on this GameObject.
        /// </summary>
        public bool animateShowAndHideWithFade = false;
        /// <summary>
        /// In simplified mode a tap closes the player, ShowControls and ShowCloseButton do nothing,
        /// and the close-button overlay is deactivated on every state change.
        /// </summary>
        public bool simplifiedMode = false;

        /// <summary>
        /// Seconds between releasing the pointer and hiding the controls.
        /// </summary>
        private float delayBeforeAutoHideControls = 3.0f;
        /// <summary>
        /// Holds -1 when no hide is pending; otherwise it holds the Time.time at which Update hides
        /// the controls and close button.
        /// </summary>
        private float timeToHideControls = -1.0f;
        /// <summary>
        /// Starts at -1, outside the 0 to 1 slider range, so the first SetSliderPosition call
        /// always reaches the slider.
        /// </summary>
        private float lastSliderPos = -1;
        private CanvasGroup controlsOverlayCanvasGroup;
        private CanvasGroup closeButtonOverlayCanvasGroup;

        // State
        public enum VideoPlayerState
        {
            Closed,
            Loading,
            Playing,
            Paused,
            Buffering,
            Seeking,
            Stalled,
            Finished,
            Error
        };

        public VideoPlayerState State
        {
            get
            {
                return _state;
            }
            // OnStateChanged runs only when the value differs, so setting the current state again
            // leaves the overlays as they are.
            set {
                var oldState = _state;
                _state = value;
                if (oldState != _state) {
                    OnStateChanged (oldState, _state);
                }
            }
        }
        public void Open(string absolutePathOrUrl){

            // The picture stays hidden until the Started event turns it back on, so no stale frame
            // from the last video shows while loading.
            displayUGUI.enabled = false;
            lastAbsolutePathOrUrl = absolutePathOrUrl;
            isPausedByUser = false;
            // Loading is set before the open call, so the loading overlay is up before any player
            // event arrives.
            State = VideoPlayerState.Loading;
            // The trailing true asks the player to start playing on its own once the media is
            // loaded.
            mediaPlayer.OpenVideoFromFile (MediaPlayer.FileLocation.AbsolutePathOrURL, absolutePathOrUrl, true);

        }

        //Change (video) player state based on command:
        protected void Pause(){
            // The flag is set before the state change and the player call, so a buffering or
            // seeking event that ends later returns to Paused.
            isPausedByUser = true;
            State = VideoPlayerState.Paused;
            mediaPlayer.Pause();
        }
        protected void ResumePlaying(){
            isPausedByUser = false;
            State = VideoPlayerState.Playing;
            mediaPlayer.Play();
        }

        //Signal video player state chnage based on system and user events:
        public void OnPlayOrPauseClicked(){
            Debug.LogFormat ("OnPlayOrPauseClicked");
            // The toggle works only from Playing or Paused; taps while loading, buffering,
            // seeking, stalled, finished or in error do nothing.
            if (State == VideoPlayerState.Playing) {
                Pause ();
            } else if (State == VideoPlayerState.Paused) {
                ResumePlaying ();
            }
        }

        public void OnErrorRetryClicked() {
            Open (lastAbsolutePathOrUrl);
        }

        public void OnReplayClicked() {
            Open (lastAbsolutePathOrUrl);
        }

        public void OnCloseClicked() {
            Debug.LogFormat ("OnCloseClicked");
            // Closing the video and destroying the GameObject are deferred, so a fade-out can
            // finish first.
            UnityEngine.Events.UnityAction callback = () => {
                mediaPlayer.CloseVideo();
                GameObject.Destroy (this.gameObject);
            };
            // Stop is called only while Playing; in other states the player is closed by the
            // callback alone.
            if (State == VideoPlayerState.Playing) {
                mediaPlayer.Stop ();
            }
            // Setting Closed runs OnStateChanged, which hides the state overlays before any fade
            // begins.
            State = VideoPlayerState.Closed;

            if (animateShowAndHideWithFade) {
                ShowOrHideWithFade (false, callback);
            } else {
                callback ();
            }
        }

        public void OnSliderValueChanged(){
            Debug.LogFormat ("timelineSlider.value = {0:0.000}", timelineSlider.value);
            // The slider value is a fraction of the clip, so it is scaled by the duration in
            // milliseconds; for example 0.25 of a 120000 ms clip seeks to 30000 ms.
            var timeMs = timelineSlider.value * mediaPlayer.Info.GetDurationMs ();
            //if the user manipulates the slider at all, we user had intentionally seeked/scrubbed
            mediaPlayer.Control.Seek(timeMs);
        }

        void Update(){

            UpdateSlider ();
            UpdateTimerText ();

            //handle touch events:
                if (Input.GetMouseButtonDown (0)) {
                    Debug.LogFormat("GetMouseButtonDown");
                    isTouchDown = true;
                //Don't want to auto-hide while user is touching screen:
                    timeToHideControls = -1.0f;
                }
                else if (Input.GetMouseButtonUp (0)) {
                    Debug.LogFormat("GetMouseButtonUp");
                    isTouchDown = false;
                    timeToHideControls = Time.time + delayBeforeAutoHideControls;
                }

            // HideControls resets timeToHideControls to -1, so this hide runs once per scheduled
            // deadline rather than every frame.
            if(timeToHideControls > 0 && Time.time > timeToHideControls){
                HideControls ();
                HideCloseButton ();
            }

        }

        public void OnPointerDownOnBackground(){
            OnTap();
        }

        private void SetSliderPosition(float v){
            // Changes under 0.001 are dropped, so the slider is not set again each frame when
            // playback has barely moved.
            if (Math.Abs(lastSliderPos - v) < 0.001) {
                return;
            }
            timelineSlider.Set(v);
            lastSliderPos = v;
        }

        private void UpdateSlider(){

            // The slider is left alone while seeking or buffering, so it does not jump back to the
            // old time while a seek is still pending.
            if (mediaPlayer != null && mediaPlayer.Control != null && (mediaPlayer.Control.IsSeeking () || mediaPlayer.Control.IsBuffering ())) {
                return;
            }

            if (mediaPlayer != null && mediaPlayer.Control != null) {
                var currentTimeMs = mediaPlayer.Control.GetCurrentTimeMs ();

                if (timelineSlider != null) {
                    var durationMs = mediaPlayer.Info.GetDurationMs ();
                    // Position is current time over duration, for example 45000 / 90000 = 0.5. A
                    // duration of 0, as before metadata arrives, gives 0.
                    float sliderPos = durationMs > 0 ? currentTimeMs / durationMs : 0f;
                    SetSliderPosition (sliderPos);
                }
            } else {
                // With no player or control, the slider goes back to the start.
                SetSliderPosition (0);
            }
        }

        private void UpdateTimerText(){
            
            if (timeText != null && mediaPlayer != null && mediaPlayer.Info != null) {
                var currentTimeMs = mediaPlayer.Control.GetCurrentTimeMs ();
                // Milliseconds are cut down to whole seconds and shown as m:ss; for example 125400
                // ms gives 125 s, shown as 2:05.
                var currentTimeSeconds = (int)(currentTimeMs / 1000);
                int current_min = currentTimeSeconds / 60;
                int current_s = currentTimeSeconds % 60;
                timeText.text = string.Format ("{0}:{1:D2}", current_min, current_s);
            }
        }

        private void UpdateDurationText(){

            if (durationText != null && mediaPlayer != null && mediaPlayer.Info != null) {
                // Same m:ss format as the time label; it is called when the MetaDataReady event
                // arrives, once a duration is known.
                var durationMs = mediaPlayer.Info.GetDurationMs ();
                var durationSeconds = (int)(durationMs / 1000);
                int duration_min = durationSeconds / 60;
                int duration_s = durationSeconds % 60;
                durationText.text = string.Format ("{0}:{1:D2}", duration_min, duration_s);
            }
        }

        private void HideControls(){
            timeToHideControls = -1.0f;
            if(controlsOverlayCanvasGroup != null) {
                // Raycasts are turned off at once, so fading controls stop catching taps before
                // they are fully invisible.
                controlsOverlayCanvasGroup.blocksRaycasts = false;
                // The fade time scales with the current alpha, so a full fade takes 0.5 s and one
                // from alpha 0.4 takes 0.2 s. DOKill stops any running fade so two tweens do not
                // fight.
                var time = (0.5f) * controlsOverlayCanvasGroup.alpha;
                controlsOverlayCanvasGroup.DOKill ();
                controlsOverlayCanvasGroup.DOFade (0.0f, time);
            }
        }

        private void ShowControls(){
            if (simplifiedMode) {
                //leave them on permanently
                return;
            }
            var time = 0.0f;
            if(controlsOverlayCanvasGroup != null) {
                controlsOverlayCanvasGroup.blocksRaycasts = true;
                // Mirrors HideControls: the time scales with the alpha still missing, so a fade
                // from alpha 0.6 takes 0.2 s.
                time = (0.5f) * (1.0f - controlsOverlayCanvasGroup.alpha);
                controlsOverlayCanvasGroup.DOKill ();
                controlsOverlayCanvasGroup.DOFade (1.0f, time);
            }
        }

        private void HideCloseButton(){

            if(closeButtonOverlayCanvasGroup != null) {
                closeButtonOverlayCanvasGroup.blocksRaycasts = false;
                var time = (0.5f) * closeButtonOverlayCanvasGroup.alpha;
                closeButtonOverlayCanvasGroup.DOKill ();
                closeButtonOverlayCanvasGroup.DOFade (0.0f, time);
            }
        }

        private void ShowCloseButton(){
            if (simplifiedMode) {
                //leave them on permanently
                return;
            }
            if(closeButtonOverlayCanvasGroup != null) {
                closeButtonOverlayCanvasGroup.blocksRaycasts = true;
                var time = (0.5f) * (1.0f - closeButtonOverlayCanvasGroup.alpha);
                closeButtonOverlayCanvasGroup.DOKill ();
                closeButtonOverlayCanvasGroup.DOFade (1.0f, time);
            }
        }

        private void OnTap(){

            if (simplifiedMode) {
                OnCloseClicked();
                return;
            }

            // An alpha under 0.5 counts as hidden, so a tap during a half-finished fade-out brings
            // the controls back. The controls return only in Playing or Paused, but the close
            // button returns in any state.
            if (controlsOverlayCanvasGroup != null && controlsOverlayCanvasGroup.alpha < 0.5f) {
                if (State == VideoPlayerState.Playing || State == VideoPlayerState.Paused) {
                    ShowControls (); 
                }
                ShowCloseButton ();
            } else {
                HideControls ();
                HideCloseButton ();
            }
        }

        /// <summary>
        /// The close-button overlay is not touched here. The controls overlay is switched off but
        /// is switched back on later in OnStateChanged.
        /// </summary>
        private void HideAllOverlays(){
            if (loadingOverlay != null) {
                loadingOverlay.SetActive (false);
            }
            if (pausedOverlay != null) {
                pausedOverlay.SetActive (false);
            }
            if (replayOverlay != null) {
                replayOverlay.SetActive (false);
            }
            if (errorOverlay != null) {
                errorOverlay.SetActive (false);
            }
            if (controlsOverlay != null) {
                controlsOverlay.SetActive (false);
            }
        }

        void Awake () {

            // The CanvasGroups are cached first, because HideControls and OnStateChanged read
            // these fields.
            if (controlsOverlay != null) {
                controlsOverlayCanvasGroup = controlsOverlay.GetComponent<CanvasGroup> ();
            }

            if (closeButtonOverlay != null) {
                closeButtonOverlayCanvasGroup = closeButtonOverlay.GetComponent<CanvasGroup> ();
            }

            State = VideoPlayerState.Closed;

            // Hide overlays to start
            HideAllOverlays();

            mediaPlayer.Events.AddListener(OnMediaPlayerVideoEvent);

            if (controlsOverlayCanvasGroup != null) {
                // Starting at alpha 0 gives HideControls below a zero fade time, so the controls
                // begin hidden with raycasts off.
                controlsOverlayCanvasGroup.alpha = 0f;
            }

            mediaPlayer.gameObject.SetActive(true);

            displayUGUI.enabled = false;

            HideControls ();
        }

        /// <summary>
        /// Fades the whole player over 0.5 s, and the callback runs when the fade ends. Without a
        /// CanvasGroup the callback runs at once, so closing still destroys the player.
        /// </summary>
        private void ShowOrHideWithFade(bool show, UnityEngine.Events.UnityAction callback = null){
            var canvasGroup = GetComponent<CanvasGroup> ();
            if (canvasGroup != null) {
                float time = 0.5f;
                if (show) {
                    // Alpha is forced to 0 before fading in, so the fade-in always takes the full
                    // 0.5 s.
                    canvasGroup.alpha = 0;
                    var newTime = (time) * (1.0f - canvasGroup.alpha);
                    canvasGroup.DOFade (1.0f, newTime).OnComplete(()=>{
                        if(callback != null){
                            callback();
                        }
                    });
                } else {
                    var newTime = (time) * (canvasGroup.alpha);
                    canvasGroup.DOFade (0.0f, newTime).OnComplete(()=>{
                        if(callback != null){
                            callback();
                        }
                    });
                }
            } else if (callback != null) {
                callback ();
            }
        }

        void Start () {
            // Start runs after the creator has set the public fields, so a flag set right after
            // Instantiate still triggers the fade-in.
            if (animateShowAndHideWithFade) {
                ShowOrHideWithFade (true);
            }
        }

        void OnMediaPlayerVideoEvent(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
        {
            // A separate check from the chain below, so the duration label updates whatever else
            // the event does.
            if (eventType == MediaPlayerEvent.EventType.MetaDataReady) {
                UpdateDurationText ();               
            }

            if ( eventType == MediaPlayerEvent.EventType.Started ) {
                displayUGUI.enabled = true;
                State = VideoPlayerState.Playing;
            }
            else if (eventType == MediaPlayerEvent.EventType.FinishedPlaying) {
                State = VideoPlayerState.Finished;
            }
            else if (eventType == MediaPlayerEvent.EventType.Error) {
                State = VideoPlayerState.Error;
            }
            else if (eventType == MediaPlayerEvent.EventType.Stalled) {
                State = VideoPlayerState.Stalled;
            }
            else if (eventType == MediaPlayerEvent.EventType.Unstalled) {
                // Pause and ResumePlaying also call the player, so after a stall the player goes
                // back to the state the user last chose.
                if (isPausedByUser) { Pause(); } else { ResumePlaying(); }
            }
            else if (eventType == MediaPlayerEvent.EventType.StartedBuffering) {
                State = VideoPlayerState.Buffering;
            }
            else if (eventType == MediaPlayerEvent.EventType.FinishedBuffering) {
                if (isPausedByUser) { Pause(); } else { ResumePlaying(); }
            }
            else if (eventType == MediaPlayerEvent.EventType.StartedSeeking) {
                State = VideoPlayerState.Seeking;
            }
            else if (eventType == MediaPlayerEvent.EventType.FinishedSeeking) {
                if (isPausedByUser) { Pause(); } else { ResumePlaying(); }
            }
        }

        void OnStateChanged(VideoPlayerState oldState, VideoPlayerState newState){
            
            // Every state overlay is cleared first, so only the ones the new state needs are
            // switched back on below.
            HideAllOverlays();
            if (newState == VideoPlayerState.Loading || newState == VideoPlayerState.Stalled || newState == VideoPlayerState.Buffering) {
                if (loadingOverlay != null) {
                    loadingOverlay.SetActive (true);
                }
            } else if (newState == VideoPlayerState.Stalled || newState == VideoPlayerState.Playing) {
                
            } else if (newState == VideoPlayerState.Finished) {
                if(autoClose){
                    // With autoClose, finishing leads to a close, which sets Closed and runs this
                    // method again, nested, before this call goes on.
                    OnCloseClicked ();
                } else {
                    if (replayOverlay){ replayOverlay.SetActive (true); }
                    HideControls ();
                }
            } else if (newState == VideoPlayerState.Paused) {
                if (pausedOverlay != null) {
                    pausedOverlay.SetActive (true);
                }
            } else if (newState == VideoPlayerState.Error) {
                ShowErrorOverlay ();
            }

            if (controlsOverlay != null) {
                controlsOverlay.SetActive (true);
                // Only Playing shows the pause button; every other state shows the play button.
                if (newState == VideoPlayerState.Playing) {
                    playButton.gameObject.SetActive (false);
                    pauseButton.gameObject.SetActive (true);
                } else {
                    playButton.gameObject.SetActive (true);
                    pauseButton.gameObject.SetActive (false);
                }
            }

            if (simplifiedMode) {
                closeButtonOverlay.SetActive (false);
            } else if (closeButtonOverlay != null) {
                closeButtonOverlay.SetActive (true);
            }
            if (newState == VideoPlayerState.Playing) {
                if (controlsOverlayCanvasGroup != null) {
                    // While playing, the close button copies the controls' alpha, so both appear
                    // and hide together, and it takes taps only while visible.
                    closeButtonOverlayCanvasGroup.alpha = controlsOverlayCanvasGroup.alpha;
                    if (closeButtonOverlayCanvasGroup.alpha > 0) {
                        closeButtonOverlayCanvasGroup.blocksRaycasts = true;
                    } else {
                        closeButtonOverlayCanvasGroup.blocksRaycasts = false;
                    }
                }
            } else if (newState == VideoPlayerState.Closed || newState == VideoPlayerState.Finished) {
                if (autoClose && closeButtonOverlayCanvasGroup != null) {
                    closeButtonOverlayCanvasGroup.alpha = 0.0f;
                    closeButtonOverlayCanvasGroup.blocksRaycasts = false;
                }
               
            } else if (closeButtonOverlayCanvasGroup != null) {
                // In every other state, such as loading, paused or error, the close button is
                // fully shown so the player can always be left.
                closeButtonOverlayCanvasGroup.alpha = 1.0f;
                closeButtonOverlayCanvasGroup.blocksRaycasts = true;
            }
        }

        private void ShowErrorOverlay(){
            if (errorText != null) {
                errorText.text = "Oops, failed to load the video\nPlease try again later";
            }
            if (errorOverlay != null) {
                errorOverlay.SetActive (true);
            }
        }
    }
}
