/*
 * Runs a guitar learning path of lessons grouped into numbered stages. It builds or loads the
 * lesson list, shows one UI row per lesson, and moves lessons from Locked or Open to Done as
 * results come in from exercises, videos and songs. Awake loads the saved chords and lessons,
 * works out stage completion and unlocks, then builds the rows. Every completion ends in
 * LessonWasCompleted, which rechecks unlocks, refreshes rows, saves the local files and raises
 * onLessonCompleted. The lessons and lessonElements lists are parallel by index, and
 * m_stageElements holds the per-stage completion and scroll data these steps share. Stage 2 and
 * later depend on the player's premium status, and a change in that status triggers a full recheck
 * and rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Peldevio;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utility;
using Utility.Collections;
using Debug = UnityEngine.Debug;

public class MelnovelLessonManager : MonoBehaviour {

    /// <summary>
    /// Best results of the advanced beat and one-minute-changes exercises. It is rebuilt from their
    /// two local files on every load, kept to one entry per type and name by VerifyProfileEntry,
    /// and written back with the lesson files on every save.
    /// </summary>
    public List<ProfileLog> profileLog = new List<ProfileLog>();
    
    /// <summary>
    /// LessonClicked raises these selection events. The clicked lesson's exact runtime type decides
    /// which one fires. The string or int argument carries that lesson's video, strum, pluck or
    /// song identifier, or its stage for song-play lessons.
    /// </summary>
    public UnityEvent onOneMinuteLessonSelected;
    public UnityEvent onBeatLessonSelected;
    public UnityEventWithString onVideoLessonSelected;
    public UnityEventWithInt onSongPlayLessonSelected;
    public UnityEventWithString onStrumLessonSelected;
    public UnityEventWithString onCustomSongLessonSelected;
    public UnityEventWithString onPickingLessonSelected;
    public UnityEvent onCapoLessonSelected;
    /// <summary>
    /// Raised with the live _availableChords list itself, not a copy, whenever it is loaded or
    /// changes. A listener that keeps the reference therefore sees later additions.
    /// </summary>
    public UnityEventWithStringList onAvailableChordsUpdated;
    public UnityEventWithString onTheoryLessonSelected;

    /// <summary>
    /// Raised last in LessonWasCompleted, after unlocks have been rechecked, rows refreshed and
    /// data saved.
    /// </summary>
    public UnityEvent onLessonCompleted;

    /// <summary>
    /// The whole path, kept sorted by id after creation or load. Positions in this list are the
    /// indexes used by the completion handlers, by UpdateLessonList and by lessonElements.
    /// </summary>
    public List<Lesson> lessons = new List<Lesson>();

    /// <summary>
    /// UI rows, where lessonElements[i] displays lessons[i]. Rows are created once and reused on
    /// later rebuilds, so this list only grows.
    /// </summary>
    public List<LessonListElement> lessonElements = new List<LessonListElement>();

    /// <summary>
    /// Prefabs for rows, spacers and the final path-complete element. RebuildLessonList
    /// instantiates them under contentRoot in display order.
    /// </summary>
    public GameObject lessonListElementPrefab;
    public GameObject lessonListGapPrefab;
    public GameObject lessonCompletePrefab;
    public Transform contentRoot;

    public ProfileLogListController logController;
    
    /// <summary>
    /// Created after the last row on the first rebuild and reused afterwards. Its unlocked state
    /// mirrors pathComplete.
    /// </summary>
    public PathCompleteElement pathCompleteElement;

    /// <summary>
    /// GetLessonIconForLesson picks from these icons. incompleteEntryIcon is the fallback for
    /// lesson types it doesn't match.
    /// </summary>
    public Sprite incompleteEntryIcon;
    public Sprite videoLessonIcon;
    public Sprite songPlayLessonIcon;
    public Sprite oneMinuteLessonIcon;
    public Sprite beatLessonIcon;
    public Sprite theoryLessonIcon;
    public Sprite capoLessonIcon;
    public Sprite customSongIcon;
    public Sprite chordExercisesIcon;
    public Sprite fingerPickingLessonIcon;

    /// <summary>
    /// PlayerPrefs key holding the unlocked chords as one comma-joined string.
    /// </summary>
    private string availableChordsKey = "available_chords";

    /// <summary>
    /// Chords the player has unlocked. It starts as A and D when nothing is stored, grows through
    /// UnlockChord and UnlockAll, and is replaced wholesale by UnlockStage.
    /// </summary>
    private List<string> _availableChords;
    public List<string> AvailableChords {
        get { return _availableChords; }
    }

    /// <summary>
    /// Set when every stage reaches full completion. It is held only in memory and, once true,
    /// stays true for this component's lifetime, so the completion popup appears at most once per
    /// run.
    /// </summary>
    private bool pathComplete;

    /// <summary>
    /// Stages numbered at or above this need full access, meaning premium and not on a free trial.
    /// </summary>
    private int firstVipStage = 2;

    /// <summary>
    /// Per-stage entry for UI and bookkeeping. RebuildLessonList fills startsAt with the index of
    /// the stage's first lesson row, and JumpToStage reads it. CheckLockedStatusForAllLessons
    /// computes completionRate as a percentage from 0 to 100.
    /// </summary>
    [Serializable]
    public class StageElement
    {
        public int stageIndex;
        public int startsAt { get; set; }
        public float completionRate { get; set; }
        public Color backGroundColor;

        public Text stageCompletionText;
    }

    /// <summary>
    /// CheckLockedStatusForAllLessons counts lessons into this list by position, so entry i must
    /// describe stage i+1. All other code looks entries up by stageIndex.
    /// </summary>
    public List<StageElement> m_stageElements;

    public ScrollRect lessonListScrollRect;

    public ChordMatrix oneMinuteMatrix;
    public ChordMatrix beatMatrix;

    public PurchaseModal purchaseModal;

    /// <summary>
    /// LoadLocalLessonData reads this value from PlayerPrefs before deciding whether to migrate.
    /// </summary>
    private int loadedPathVersion;

    /// <summary>
    /// Stamped after a path is created or migrated. Any stored value other than this makes the next
    /// load rebuild the path and copy saved states into it.
    /// </summary>
    private const int CURRENT_PATH_VERSION = 2;
    private const string MELNOVEL_PATH_VERSION_KEY = "MELNOVEL_LESSON_PATH_VERSION";

    private const string CustomSongLessonSourceXmlPrefix = "";

    /// <summary>
    /// Chords introduced at each stage, keyed 1 to 9. The cumulative lookups assume the keys run
    /// from 1 without gaps. Stage 9 adds no chords.
    /// </summary>
    public static Dictionary<int, List<string>> StageChords = new Dictionary<int, List<string>> {
        {1, new List<string>{"A", "D", "E"}},
        {2, new List<string>{"Em", "Am", "Dm"}},
        {3, new List<string>{"G", "C"}},
        {4, new List<string>{"G7", "C7", "B7", "Fmaj7"}},
        {5, new List<string>{"A7", "E7", "D7"}},
        {6, new List<string>{"F"}},
        {7, new List<string>{"E5", "F5", "G5", "Asus2", "Asus4", "Dsus2", "Dsus4", "Esus4"}},
        {8, new List<string>{"A5", "B5", "C5", "D5"}},
        {9, new List<string>{}}
    };

    /// <summary>
    /// Minimum matrix score for a chord pair to count as mastered, 20 for both exercise types.
    /// </summary>
    private const int MinResultForOneMinuteExercise = 20;
    private const int MinResultForBeatExercise = 20;
    /// <summary>
    /// PlayerPrefs flag set to 1 when the capo video or the capo lesson is completed.
    /// </summary>
    private const string MELNOVEL_PATH_CAPO_KEY = "MELNOVEL_PATH_CAPO_ENABLED";

    private static MelnovelLessonManager _instance;

    /// <summary>
    /// Returns the component stored in Awake, or null before any instance has woken.
    /// </summary>
    public static MelnovelLessonManager Instance() {
        return _instance;
    }

    /// <summary>
    /// Lazily built cache of every path chord, 28 in total.
    /// </summary>
    private static List<string> _allMelnovelChords;

    /// <summary>
    /// Built on first call from stages 1 to StageChords.Keys.Count, which is 9. Every later call
    /// returns this same list instance.
    /// </summary>
    public static List<string> GetAllMelnovelChords() {
        if (_allMelnovelChords == null) {
            _allMelnovelChords = GetAllChordsUpToStage(StageChords.Keys.Count);
        }

        return _allMelnovelChords;
    }

    /// <summary>
    /// Concatenates the chord lists of stages 1 through stage, in stage order. stage is capped at
    /// the number of defined stages, and zero or below gives an empty list. For example, stage 3
    /// gives A, D, E, Em, Am, Dm, G, C, and any stage above 9 gives all 28 chords.
    /// </summary>
    public static List<string> GetAllChordsUpToStage(int stage) {
        List<string> chords = new List<string>();
        stage = Math.Min(stage, StageChords.Keys.Count);
        if (stage <= 0) {
            return chords;
        }
        for (int i = 1; i <= stage; i++) {
            chords.AddRange(StageChords[i]);
        }
        return chords;
    }

    /// <summary>
    /// Reads a stage from a song category of the form "Stage N", matching the prefix without regard
    /// to case and parsing the last space-separated word. Songs without such a category, or whose
    /// last word is not a number, get StageChords.Count + 1, which is 10, one past the final stage.
    /// For instance "stage 4" gives 4, while "Stage" alone gives 10.
    /// </summary>
    public static int StageForSong(Song song) {
        int stage = StageChords.Count+1;
        if (song.originalCategory != null && song.originalCategory.StartsWith("Stage", StringComparison.InvariantCultureIgnoreCase)) {
            try {
                int parsedStage;
                if (int.TryParse(song.originalCategory.Split(' ').Last(), out parsedStage))
                    stage = parsedStage;
            } catch {
                Log.Warning("Ignoring category stage " + song.originalCategory + " in chord set limiting.");
            }
        }
        return stage;
    }

    void Awake() {
        _instance = gameObject.GetComponent<MelnovelLessonManager>();
        var version = PlayerPrefs.GetInt(MELNOVEL_PATH_VERSION_KEY, 0);

        // Order matters here: chords and lessons must be loaded before the lock check reads their
        // states, and the rows are built only from the checked states.
        LoadAvailableChords();
        LoadLocalLessonData();
        // Passing true means that reaching full completion at startup sets pathComplete quietly,
        // without the popup and analytics event.
        CheckLockedStatusForAllLessons(true);
        RebuildLessonList();

        // Premium changes alter which lessons may open and which rows show as locked, so they
        // trigger a recheck and a full rebuild.
        PlayerProfile.onPremiumStatusChanged += OnPremiumStatusChanged;
    }
    
    private void Start() {
        ForceAdvancedChords();
    }
    
    /// <summary>
    /// Highlights the first lesson in path order that is Open and already has a row, showing the
    /// player where to continue. Theory and Done lessons are passed over, and at most one row is
    /// highlighted.
    /// </summary>
    private void OnEnable() {
        for (int i = 0; i < lessons.Count; i++) {
            if (lessons[i].CurrentState == Lesson.State.Open) {
                // If the rows haven't been built yet, this lesson has no row, and the search moves
                // on to the next Open lesson.
                if (i < lessonElements.Count && lessonElements[i] != null) {
                    Highlighter.HighlighterOptions opts = new Highlighter.HighlighterOptions();
                    opts.timeToShow = 1f;
                    Highlighter.ShowHighlight(lessonElements[i].GetComponent<RectTransform>(), opts);
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// The recheck runs in background mode, so a status change never shows the completion popup.
    /// </summary>
    public void OnPremiumStatusChanged(bool isPremium) {
        CheckLockedStatusForAllLessons(true);
        RebuildLessonList();
    }
    
    /// <summary>
    /// Brings the rows in line with lessons. Existing rows are updated in place, and missing ones
    /// are instantiated with a spacer before each row except the very first. After the last lesson,
    /// a spacer and the path-complete element are appended. The same pass records where each stage
    /// starts and makes rows look locked when the player lacks access.
    /// </summary>
    public void RebuildLessonList() {

        // Full access needs premium without a free trial; a trial alone doesn't open stage 2 and
        // later.
        bool canOpenLocked = PlayerProfile.isPremium && !AccessManager.IsOnFreeTrial;

        for (int i = 0; i < lessons.Count; i++) {

            LessonListElement element;
            if (lessonElements.Count > i) {
                element = lessonElements[i];
                lessonElements[i].UpdateLessonElement(lessons[i], GetLessonIconForLesson(lessons[i]), GetBackgroundColorForStage(lessons[i].stage), delegate(Lesson clickedLesson) {
                    LessonClicked(clickedLesson);
                });
            } else {
                // A spacer goes before every new row except when no row exists yet, so the list
                // alternates starting with a row.
                if (lessonElements.Count > 0) {
                    GameObject gapInstance = Instantiate(lessonListGapPrefab);
                    gapInstance.transform.SetParent(contentRoot, false);
                }
                GameObject go = Instantiate(lessonListElementPrefab);
                go.transform.SetParent(contentRoot, false);
                element = go.GetComponent<LessonListElement>();
                element.UpdateLessonElement(lessons[i], GetLessonIconForLesson(lessons[i]), GetBackgroundColorForStage(lessons[i].stage), delegate(Lesson clickedLesson) {
                    LessonClicked(clickedLesson);
                });
                lessonElements.Add(element);
            }

            // Records the index of each stage's first lesson. 0 doubles as the "not yet set"
            // marker, and once set a value is kept across later rebuilds. Because ids rise with
            // the stage, the first match is the stage's first row. Position 0 is skipped, so its
            // startsAt stays 0, which is where the first stage's rows begin anyway.
            for (var j = 1; j < m_stageElements.Count; j++)
            {
                if (m_stageElements[j].startsAt == 0 && lessons[i].stage == m_stageElements[j].stageIndex)
                {
                    m_stageElements[j].startsAt = i;
                }
            }

            // Only the row is forced to look locked; the lesson's own state stays Open or Theory.
            // Regaining full access therefore shows it normally on the next rebuild, and
            // LessonClicked blocks these lessons separately.
            if (lessons[i].stage >= firstVipStage && !canOpenLocked && (lessons[i].CurrentState == Lesson.State.Open || lessons[i].CurrentState == Lesson.State.Theory))
            {
                element.ForceLessonElementToState(Lesson.State.Locked);
            }
            
            // Runs once, after the last lesson. The path-complete element is instantiated only the
            // first time and just toggled afterwards.
            if (i == lessons.Count-1) {
                GameObject gapInstance = Instantiate(lessonListGapPrefab);
                gapInstance.transform.SetParent(contentRoot, false);
                if (pathCompleteElement == null) {
                    GameObject go = Instantiate(lessonCompletePrefab);
                    go.transform.SetParent(contentRoot, false);
                    pathCompleteElement = go.GetComponent<PathCompleteElement>();
                }
                pathCompleteElement.SetUnlocked(pathComplete);
            }
        }
    }
    
    /// <summary>
    /// Refreshes only the rows at the given lesson indexes and flashes a highlight on each row now
    /// Done. An index without a row falls back to a full rebuild and stops the loop there, because
    /// the rebuild already covers the remaining indexes.
    /// </summary>
    public void UpdateLessonList(List<int> changedIndexes) {

        foreach (int index in changedIndexes) {
            // The range check uses lessonElements, so lessons whose rows don't exist yet, as
            // during a first load, lead to the rebuild.
            if (index >= lessonElements.Count || index < 0) {
                RebuildLessonList();
                break;
            }
            if (lessons[index].CurrentState == Lesson.State.Done) {
                Highlighter.HighlighterOptions opts = new Highlighter.HighlighterOptions();
                opts.timeToShow = 1f;
                Highlighter.ShowHighlight(lessonElements[index].GetComponent<RectTransform>(), opts);
            }
            lessonElements[index].UpdateLessonElement(lessons[index], GetLessonIconForLesson(lessons[index]), GetBackgroundColorForStage(lessons[index].stage), delegate(Lesson clickedLesson) {
                LessonClicked(clickedLesson);
            });
        }
    }

    /// <summary>
    /// Scrolls the list toward the first row of the given stage. The offset between the content and
    /// that row, with both converted into the scroll rect's local space, becomes the content's
    /// anchored position. startsAt must have been filled by a rebuild; a stage whose start was
    /// never recorded keeps 0 and goes to the first row.
    /// </summary>
    public void JumpToStage(int stage)
    {
        var element = 0;

        element = m_stageElements.Find(p => p.stageIndex == stage).startsAt;

        lessonListScrollRect.content.anchoredPosition = (Vector2)lessonListScrollRect.transform.InverseTransformPoint(lessonListScrollRect.content.position)
            - (Vector2)lessonListScrollRect.transform.InverseTransformPoint(lessonElements[element].transform.position);

    }
    
    /// <summary>
    /// Maps the vertical scroll position to the stage of the lesson at that fraction of the list,
    /// where a normalized position of 1 is the top. With the 96 lessons CreateNewLessonList builds,
    /// position 0.25 gives floor(0.75 × 96) = 72, which is lessons[72], id 75, stage 7. Position 0
    /// gives 96, clamped to index 95. Returns 0 when there are no lessons.
    /// </summary>
    public int NormalizedPositionToStage()
    {
        if (lessons.Count > 0)
        {
            return lessons[Mathf.Clamp(Mathf.FloorToInt((1-lessonListScrollRect.verticalNormalizedPosition) * lessons.Count), 0, lessons.Count - 1)].stage;
        } 
        return 0;
    }
    
    /// <summary>
    /// Shared tail of every completion; callers set the lesson states before calling. It logs an
    /// analytics event per valid index and rechecks stage unlocks in foreground mode, so finishing
    /// the path shows its popup. It then refreshes either all rows or just the changed ones, saves
    /// all lesson and profile files, and raises onLessonCompleted.
    /// </summary>
    private void LessonWasCompleted(List<int> completedIndexes) {
        foreach (int index in completedIndexes) {
            if (lessons.Count > index && index >= 0) {
                MellevelAnalytics analytics = MellevelAnalytics.Instance();
                analytics.MixpanelLogEvent("Completed Lesson", new Dictionary<string, object>() {
                    {"Lesson", lessons[index].description},
                    {"Lesson Id", lessons[index].id},
                });
            }
        }

        // A newly opened lesson can sit in any later row, so an unlock needs the full rebuild.
        // Otherwise only the completed rows change.
        var needsFullRebuild = CheckLockedStatusForAllLessons(false);

        if (needsFullRebuild) {
            RebuildLessonList();
        } else {
            UpdateLessonList(completedIndexes);
        }

        SaveLocalLessonData();

        onLessonCompleted.Invoke();
    }
    
    /// <summary>
    /// Recomputes each stage's done-over-total count and text. Lessons still Locked open once their
    /// previous stage is fully complete and the player has full access. pathComplete is set once
    /// every stage is complete. Returns whether anything changed that needs a full row rebuild;
    /// onBackgroundCheck true suppresses the completion popup and analytics.
    /// </summary>
    private bool CheckLockedStatusForAllLessons(bool onBackgroundCheck) {
        var needsFullRebuild = false;
        bool canOpenLocked = PlayerProfile.isPremium && !AccessManager.IsOnFreeTrial;

        // Row s-1 holds stage s: column 0 is the stage's lesson total and column 1 the lessons
        // counted complete.
        int[,] completionSize = new int[m_stageElements.Count, 2];
        
        // Initialize completion info: amount of completed and total lesson in stage
        for (int i = 0; i < lessons.Count; i++)
        {
            // Lessons whose stage lies past the last stage element are left out of all counts.
            if (lessons[i].stage-1 < m_stageElements.Count)
            {
                completionSize[lessons[i].stage-1, 0] += 1;

                // Counting all opened lessons too, since a Theory lesson might not have time to be opened but still is complete
                if (lessons[i].CurrentState == Lesson.State.Done ||
                    lessons[i].CurrentState == Lesson.State.Theory)
                {
                    // Theory lessons start in the Theory state, so they count as complete from the
                    // start. Stage 5, for example, begins at 1/8.
                    completionSize[lessons[i].stage - 1, 1] += 1;
                }
            }
        }
        
        for (int i = 0; i < m_stageElements.Count; i++)
        {
            // Example: stage 2 has 12 lessons, so with 11 done the rate is 91.7 and the text reads
            // "11/12". A stage with no counted lessons gives 0/0, a NaN rate, which fails both the
            // > 99 and the <= 99 tests below.
            m_stageElements[i].completionRate = ((float) completionSize[i, 1] / completionSize[i, 0]) * 100;
            m_stageElements[i].stageCompletionText.text = completionSize[i, 1] + "/" + completionSize[i, 0];
        }

        // Check and unlock stages
        for (int i = 0; i < lessons.Count; i++)
        {
            // Greater than 99 demands every lesson of the previous stage; stage 1 at 20 of 21 is
            // only 95.2. Only lessons still Locked are touched, and without full access nothing
            // opens.
            if (lessons[i].stage > 1 &&
                m_stageElements.Find(p => p.stageIndex == lessons[i].stage - 1).completionRate > 99 &&
                lessons[i].CurrentState == Lesson.State.Locked && canOpenLocked)
            {
                // An exact TheoryLesson gets the Theory state, which counts as complete; every
                // other type becomes Open.
                if (lessons[i].GetType() == typeof(TheoryLesson))
                {
                    lessons[i].CurrentState = Lesson.State.Theory;
                }
                else
                {
                    lessons[i].CurrentState = Lesson.State.Open;
                }

                needsFullRebuild = true;
            }
        }

        // Checked only until the path has first been completed. Any stage at 99 percent or less
        // keeps the path incomplete.
        if (!pathComplete)
        {
            bool foundIncompleteStage = false;
            for (int i = 0; i < m_stageElements.Count; i++)
            {
                if (m_stageElements[i].completionRate <= 99)
                {
                    foundIncompleteStage = true;
                    break;
                }
            }
            if (!foundIncompleteStage)
            {
                pathComplete = true;
                needsFullRebuild = true;

                // Of the popup's two callbacks, one opens the congratulations video and closes the
                // popup only when a video player exists; the other just dismisses.
                if (!onBackgroundCheck)
                {
                    OverlayController.Instance.ShowOverlay(OverlayType.Standard, "learning_path_complete_popup", string.Empty,
                        "Congratulations on completing the Learning Path! Now you have unlocked all the chords and songs. Check out the playground in the songlist to find new awesome songs!", string.Empty,
                        "Watch Congratulations Video",
                        "Ok", false, null, null, null,
                        () =>
                        {
                            if (MelnovelVideoPlayer.Instance != null)
                            {
                                MelnovelVideoPlayer.Instance.OpenMelnovelVideo("congratulations");
                                OverlayController.Instance.Dismiss();
                            }
                        },
                        () => { OverlayController.Instance.Dismiss(); });

                    MellevelAnalytics analytics = MellevelAnalytics.Instance();
                    analytics.MixpanelLogEvent("Learning Path Complete", null);
                }
            }
        }



        return needsFullRebuild;
    }

    /// <summary>
    /// Returns the background colour from the stage's StageElement. If no element matches the
    /// stage, it parses a fixed HTML hex colour instead, and returns white if that string fails to
    /// parse.
    /// </summary>
    private Color GetBackgroundColorForStage(int stage)
    {
        StageElement stageElement = m_stageElements.Find(p => p.stageIndex == stage);
        if (stageElement != null)
        {
            return stageElement.backGroundColor;
        }

        Color initialColor;
        if (ColorUtility.TryParseHtmlString("#548d12", out initialColor))
        {
            return initialColor;
        }

        return Color.white;
    }

    /// <summary>
    /// Matches the exact runtime type, so a subclass of a listed lesson type gets the fallback
    /// icon. One-minute and beat lessons share the chord-exercise icon, and strumming lessons reuse
    /// the song-play icon.
    /// </summary>
    private Sprite GetLessonIconForLesson(Lesson lesson) {
        Type myType = lesson.GetType();
        if (myType == typeof(VideoLesson)) {
            return videoLessonIcon;
        }
        if(myType == typeof(SongPlayLesson)) {
            return songPlayLessonIcon;
        }
        if(myType == typeof(OneMinuteLesson)) {
            return chordExercisesIcon;
        }
        if(myType == typeof(BeatLesson)) {
            return chordExercisesIcon;
        }
        if (myType == typeof(CapoLesson)) {
            return capoLessonIcon;
        }
        if(myType == typeof(FingerPickingLesson)) {
            return fingerPickingLessonIcon;
        }
        if (myType == typeof(StrummingLesson)) {
            return songPlayLessonIcon;
        }
        if(myType == typeof(TheoryLesson)) {
            return theoryLessonIcon;
        }
        if (myType == typeof(CustomSongLesson)) {
            return customSongIcon;
        }
        return incompleteEntryIcon;
    }
    
    /// <summary>
    /// Handles a row tap. A locked lesson only explains itself: full-access players and stage-1
    /// lessons are told to finish the previous stage, and anyone else is offered full access.
    /// Unlocked lessons from stage 2 up still require full access. Otherwise the lesson's exact
    /// type picks the selection event, and Done lessons go through the same route, so they can be
    /// replayed.
    /// </summary>
    public void LessonClicked(Lesson lesson) {
        if (lesson.CurrentState == Lesson.State.Locked)
        {
            if (PlayerProfile.isPremium && !AccessManager.IsOnFreeTrial)
            {
                // Free paid user lesson clicked
                OverlayController.Instance.ShowOverlay(OverlayType.Standard, "complete_lessons_stage_requirement_popup", string.Empty,
                    "Complete all lessons on Stage " + (lesson.stage-1) + " to open this lesson. (Stages 2-9 require Full Access)", string.Empty, "OK", string.Empty, false,
                    null, null, null, () => { OverlayController.Instance.Dismiss(); });
            }
            else if (lesson.stage < firstVipStage)
            {
                // Free paid user lesson clicked
                OverlayController.Instance.ShowOverlay(OverlayType.Standard, "complete_lessons_first_vip_stage_requirement_popup", string.Empty,
                    "Complete all lessons on Stage " + (lesson.stage-1) + " to open this lesson.", string.Empty, "OK", string.Empty, false,
                    null, null, null, () => { OverlayController.Instance.Dismiss(); });
            }
            else
            {
                // free user lesson clicked
                ShowGetFullAccessOverlay();
            }

            return;
        }

        // Catches lessons that are Open or Theory in data but that RebuildLessonList shows as
        // locked to players without full access.
        if (lesson.stage >= firstVipStage)
        {
            if (!PlayerProfile.isPremium || AccessManager.IsOnFreeTrial)
            {
                // free or trial paid user lesson clicked
                ShowGetFullAccessOverlay();
                return;
            }
        }
        
        // Each type test is exact and the types differ, so at most one branch below fires per
        // click.
        Type myType = lesson.GetType();
        if (myType == typeof(VideoLesson)) {
            this.onVideoLessonSelected.Invoke(((VideoLesson)lesson).videoId);
        }
        // Theory lessons play their video through the same event as video lessons; they already
        // count as complete, so nothing needs marking.
        if (myType == typeof(TheoryLesson)) {
            this.onVideoLessonSelected.Invoke(((TheoryLesson)lesson).videoId);
        }
        if (myType == typeof(SongPlayLesson)) {
            this.onSongPlayLessonSelected.Invoke(lesson.stage);
        }
        if (myType == typeof(OneMinuteLesson)) {
            this.onOneMinuteLessonSelected.Invoke();
        }
        if (myType == typeof(BeatLesson)) {
            this.onBeatLessonSelected.Invoke();
        }
        if (myType == typeof(StrummingLesson)) {
            this.onStrumLessonSelected.Invoke(((StrummingLesson)lesson).strumId);
        }
        if (myType == typeof(CustomSongLesson)) {
            this.onCustomSongLessonSelected.Invoke(((CustomSongLesson)lesson).xmlName);
        }
        if (myType == typeof(FingerPickingLesson)) {
            this.onPickingLessonSelected.Invoke(((FingerPickingLesson)lesson).pluckId);
        }
        // Selecting a capo lesson completes it at once: the first Open CapoLesson in the list is
        // set to Done, the capo flag is stored, and the completion goes through
        // LessonWasCompleted. If no capo lesson is Open, only the event is raised.
        if (myType == typeof(CapoLesson)) {
            this.onCapoLessonSelected.Invoke();

            // Special case to auto-mark capo lesson complete
            var indexesToComplete = new List<int>();
            for (int i = 0; i < lessons.Count; i++ ) {
                if (lessons[i].GetType() == typeof(CapoLesson) && lessons[i].CurrentState == Lesson.State.Open) {
                    lessons[i].CurrentState = Lesson.State.Done;
                    indexesToComplete.Add(i);

                    // The same flag that completing the capo video stores.
                    PlayerPrefs.SetInt(MELNOVEL_PATH_CAPO_KEY, 1);

                    break;
                }
            }

            if (indexesToComplete.Count > 0) {
                LessonWasCompleted(indexesToComplete);
            }
        }
    }

    /// <summary>
    /// Takes the star rating given after a song. Two stars or more count as a play of the current
    /// song toward song-play lessons; one star or less is only logged.
    /// </summary>
    public void SelfAssessment(int value)
    {
        Log.Message("Self assessment with " + value + " stars");
        if (value > 1)
        {
            CompletedSongPlay(CurrentSong.song);
        }
    }

    public void ShowGetFullAccessOverlay()
    {
        OverlayController.Instance.ShowOverlay(OverlayType.Standard, "locked_lesson_clicked_popup", string.Empty,
            "Get all Learning Path Stages and full songs by upgrading to full access today!", string.Empty,
            "Get Full Access",
            "Cancel", false, null, null, null,
            () => {OverlayController.Instance.Dismiss(); });
    }

    /// <summary>
    /// Applies a one-minute-changes result. If either of the first two chords lies outside stages 1
    /// to 3, every one-minute lesson listing either chord is marked Done at once. In every case, a
    /// lesson containing both chords also completes when the score is at least 20 and the matrix
    /// holds at least 20 for every pair of its required chords. All completed indexes go to
    /// LessonWasCompleted together.
    /// </summary>
    public void CompletedOneMinuteExercise(int result, string firstChord, string secondChord, string thirdChord) {
        var indexesToComplete = new List<int>();
        List<string> tempList = new List<string>();
        // Example: A with G7 sets this, since G7 isn't among A, D, E, Em, Am, Dm, G, C. A with D
        // does not set it.
        var forceSwitchingCompleted = ! (GetAllChordsUpToStage(3).Contains(firstChord) && GetAllChordsUpToStage(3).Contains(secondChord));
        for (int i = 0; i < lessons.Count; i++) {
            if (lessons[i].GetType() == typeof(OneMinuteLesson) ) {
                tempList.Clear();
                tempList.AddRange(((OneMinuteLesson) lessons[i]).requiredChords);

                if (forceSwitchingCompleted) {
                    // Allow swithcing practice lessons that contain new chords 
                    if (tempList.Contains(firstChord) || tempList.Contains(secondChord)) {
                        // This branch checks neither the score nor the lesson's current state.
                        lessons[i].CurrentState = Lesson.State.Done;
                        indexesToComplete.Add(i);
                    }
                }

                if (tempList.Contains(firstChord) && tempList.Contains(secondChord)) {
                    if (result >= MinResultForOneMinuteExercise) {
                        // Builds each unordered pair of required chords once and drops self-pairs
                        // by keeping only pairs whose first chord sorts before the second. A, D, E
                        // gives (A,D), (A,E), (D,E). The query runs lazily when enumerated below.
                        var allPermutations = from item in tempList
                            from item2 in tempList
                            select new {item, item2} into a
                            where a.item.CompareTo(a.item2) < 0
                            select new[] {a.item, a.item2};

                        bool completesLesson = true;
                        foreach (var permutation in allPermutations) {
                            // Every pair of the lesson is read from the matrix, not just the
                            // chords just played, so all its transitions need practice. The first
                            // weak pair ends the check.
                            if (oneMinuteMatrix.GetResultForCell(permutation[0], permutation[1]) < MinResultForOneMinuteExercise) {
                                completesLesson = false;
                                break;
                            }
                        }

                        if (completesLesson) {
                            lessons[i].CurrentState = Lesson.State.Done;
                            indexesToComplete.Add(i);
                        }
                    }
                }
            }

        }
        if (indexesToComplete.Count > 0) {
            LessonWasCompleted(indexesToComplete);
        }
    }

    /// <summary>
    /// A chord is advanced when it isn't among the 8 chords of stages 1 to 3.
    /// </summary>
    private bool IsAdvancedChord(string chord)
    {
        return !GetAllChordsUpToStage(3).Contains(chord);
    }

    private bool ContainsAdvancedChords(IEnumerable<string> chords)
    {
        foreach (var chord in chords)
        {
            if (IsAdvancedChord(chord)) return true;
        }
        return false;
    }

    /// <summary>
    /// True when every unordered pair of the lesson's required chords scores at least 20 in the
    /// beat matrix. A lesson with fewer than two required chords has no pairs and counts as
    /// complete, so stage 6's beat lesson, which lists only F, passes straight away.
    /// </summary>
    private bool IsBeatLessonComplete(BeatLesson lesson)
    {
        var allRequiredPermutations = from x0 in lesson.requiredChords
            from x1 in lesson.requiredChords
            select new {x0, x1} into a
            where a.x0.CompareTo(a.x1) < 0
            select new Tuple<string,string>(a.x0, a.x1);

        foreach (var permutation in allRequiredPermutations) {
            if (beatMatrix.GetResultForCell(permutation.Item1, permutation.Item2) < MinResultForBeatExercise) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Completes at most one beat lesson per call: the first Open one in path order that qualifies.
    /// A lesson qualifies when all its chord pairs are mastered, or when it lists an advanced chord
    /// and the exercise just played used one too. Beginner-only lessons need the full matrix.
    /// Completion is judged from the matrix and the chords, not from the result value.
    /// </summary>
    public void CompletedBeatExercise(int result, string firstChord, string secondChord, string thirdChord) {
        Log.Message($"Beat exercise with chords {firstChord}, {secondChord}, {thirdChord} ");

        for (int i = 0; i < lessons.Count; i++) {
            // The is test also matches subclasses, unlike the exact type checks used elsewhere.
            if (lessons[i] is BeatLesson && lessons[i].CurrentState == Lesson.State.Open) {
                var lesson = lessons[i] as BeatLesson;

                var containsAdvancedChords = ContainsAdvancedChords(lesson.requiredChords);
                // Example: an exercise with E5, F5 and G5 completes the stage 4 lesson listing G7,
                // C7, B7 and Fmaj7 before its pairs are practiced, if that is the first open beat
                // lesson to qualify.
                var currentResultContainsAdvancedChords = ContainsAdvancedChords(new List<string>() {firstChord, secondChord, thirdChord});
                var lessonIsComplete = IsBeatLessonComplete(lesson);

                if (!lessonIsComplete)
                {
                    if (!containsAdvancedChords)
                    {
                        // Allow existing lesson progress to apply even from a beginner path 
                        continue;
                    }
                    else
                    {
                        // only advanced chord beginner stuff counts as completion
                        if (!currentResultContainsAdvancedChords)
                        {
                            continue;
                        }
                    }
                }

                lesson.CurrentState = Lesson.State.Done;
                var indexesToComplete = new List<int>();
                indexesToComplete.Add(i);
                LessonWasCompleted(indexesToComplete);
                break;
            }
        }
    }

    /// <summary>
    /// Counts one play toward the first Open song-play lesson of the song's stage, read from a
    /// category "Stage N"; the third play marks it Done. Here the prefix test is case-sensitive,
    /// and int.Parse throws on a non-numeric last word. Songs from other categories count toward
    /// nothing.
    /// </summary>
    public void CompletedSongPlay(Song song)
    {
        Log.Message("Song play " + song.title + " from " + song.originalCategory + "");

        if (song.originalCategory.StartsWith("Stage"))
        {
            int stage = int.Parse(song.originalCategory.Split(' ').Last());
            for (int i = 0; i < lessons.Count; i++)
            {
                var lesson = lessons[i] as SongPlayLesson;
                if (lesson != null && lesson.CurrentState == Lesson.State.Open)
                {
                    if (lesson.stage == stage)
                    {
                        // playsDone lives on the lesson object. A play that doesn't reach 3
                        // triggers no save from this method, so it reaches disk with the next
                        // save.
                        lesson.playsDone += 1;
                        Log.Message("Lesson " + lesson.description + " " + lesson.playsDone + "/3 done." );
                        if (lesson.playsDone >= 3)
                        {
                            lesson.CurrentState = Lesson.State.Done;
                            var indexesToComplete = new List<int>();
                            indexesToComplete.Add(i);
                            LessonWasCompleted(indexesToComplete);
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Completes the Open video lesson with this video id and applies its unlock. "CAPO" stores the
    /// capo flag, and any other non-empty value goes to UnlockChord. A video lesson already Done
    /// with the same id reapplies its unlock without completing anything, so replaying it restores
    /// the chords. The exact type test leaves theory lessons out.
    /// </summary>
    public void CompletedVideoPlay(string videoId) {
        var indexesToComplete = new List<int>();
        for (int i = 0; i < lessons.Count; i++ ) {
            if (lessons[i].GetType() == typeof(VideoLesson)) {
                String lessonUnlocks = ((VideoLesson)lessons[i]).unlockedChord;

                if (((VideoLesson)lessons[i]).videoId == videoId && lessons[i].CurrentState == Lesson.State.Open) {
                    lessons[i].CurrentState = Lesson.State.Done;

                    if (lessonUnlocks != string.Empty) {
                        if (lessonUnlocks == "CAPO") {
                            PlayerPrefs.SetInt(MELNOVEL_PATH_CAPO_KEY, 1);
                        } else {
                            UnlockChord(((VideoLesson)lessons[i]).unlockedChord);
                        }
                    }
                    indexesToComplete.Add(i);

                    break;
                } else if (((VideoLesson)lessons[i]).videoId == videoId && lessons[i].CurrentState == Lesson.State.Done && ((VideoLesson)lessons[i]).unlockedChord != string.Empty) {
                    if (lessonUnlocks == "CAPO") {
                        PlayerPrefs.SetInt(MELNOVEL_PATH_CAPO_KEY, 1);
                    } else {
                        UnlockChord(((VideoLesson)lessons[i]).unlockedChord);
                    }

                }
            }
        }
        if (indexesToComplete.Count > 0) {
            LessonWasCompleted(indexesToComplete);
        }
    }

    /// <summary>
    /// Picking, strumming and custom-song practice share one pattern: the first Open lesson of the
    /// exact type with a matching id is set to Done and passed on. A practice whose lesson is
    /// Locked or already Done changes nothing. Pluck id "pluck-6-0" belongs to lessons 81 and 91,
    /// so each practice advances only the earlier one still open.
    /// </summary>
    public void CompletedPickingPractice(string pluckId) {
        var indexesToComplete = new List<int>();
        for (int i = 0; i < lessons.Count; i++ ) {
            if (lessons[i].GetType() == typeof(FingerPickingLesson) && ((FingerPickingLesson) lessons[i]).pluckId == pluckId && lessons[i].CurrentState == Lesson.State.Open) {
                lessons[i].CurrentState = Lesson.State.Done;
                indexesToComplete.Add(i);
                break;
            }
        }
        if (indexesToComplete.Count > 0) {
            LessonWasCompleted(indexesToComplete);
        }
    }

    /// <summary>
    /// "strum-8-3" appears in lessons 32 and 49. A completed practice marks whichever of them comes
    /// first while still open.
    /// </summary>
    public void CompletedStrummingPractice(string strumId) {
        var indexesToComplete = new List<int>();
        for (int i = 0; i < lessons.Count; i++ ) {
            if (lessons[i].GetType() == typeof(StrummingLesson) && ((StrummingLesson) lessons[i]).strumId == strumId && lessons[i].CurrentState == Lesson.State.Open) {
                lessons[i].CurrentState = Lesson.State.Done;
                indexesToComplete.Add(i);
                break;
            }
        }
        if (indexesToComplete.Count > 0) {
            LessonWasCompleted(indexesToComplete);
        }
    }

    /// <summary>
    /// The session name must equal the lesson's xmlName exactly, case included.
    /// </summary>
    public void CompletedJamminPractice(string sessionName) {
        var indexesToComplete = new List<int>();
        for (int i = 0; i < lessons.Count; i++ ) {
            if (lessons[i].GetType() == typeof(CustomSongLesson) && ((CustomSongLesson) lessons[i]).xmlName == sessionName && lessons[i].CurrentState == Lesson.State.Open) {
                lessons[i].CurrentState = Lesson.State.Done;
                indexesToComplete.Add(i);
                break;
            }
        }
        if (indexesToComplete.Count > 0) {
            LessonWasCompleted(indexesToComplete);
        }
    }

    public void ForceAdvancedChords() {
        GuitarDiaryManager.Instance ().SetCurrentChordLevel (ChordLevel.Advanced, false);
    }

    /// <summary>
    /// Returns the stage of the last lesson in list order that is Open or Done. Locked and Theory
    /// lessons are ignored, and an empty list gives -1.
    /// </summary>
    public int HighestOpenStage() {
        if (lessons.Count > 0) {
            return lessons.FindLast(p => p.CurrentState == Lesson.State.Open || p.CurrentState == Lesson.State.Done).stage;
        } else {
            return -1;
        }
    }

    /// <summary>
    /// Adds each comma-separated chord, trimmed, that isn't already available. Listeners are told
    /// and the list is saved only when something was added. For example, "E5, F5, G5" adds E5, F5
    /// and G5 without the spaces.
    /// </summary>
    public void UnlockChord(String chordString) {
        String[] chords = chordString.Split(',');

        _availableChords.ForEach(x => x.Trim());

        bool chordsChanged = false;

        if (chords.Length > 0) {
            for (int i = 0; i < chords.Length; i++) {
                String currentChord = chords[i].Trim();
                if (!_availableChords.Contains(currentChord)) {
                    _availableChords.Add(currentChord);
                    chordsChanged = true;
                }
            }

            if (chordsChanged) {
                onAvailableChordsUpdated.Invoke(_availableChords);
                SaveAvailableChords();
            }
        }
    }

    /// <summary>
    /// Grants every path chord and opens every Locked lesson, leaving Theory and Done states as
    /// they are, then saves and rebuilds. Stage completion isn't rechecked here.
    /// </summary>
    public void UnlockAll() {
        // Except filters out chords already held, so no duplicates are added.
        _availableChords.AddRange(GetAllMelnovelChords().Except(_availableChords).ToList());
        onAvailableChordsUpdated.Invoke(_availableChords);
        for (int i = 0; i < lessons.Count; i++ ) {
            if (lessons[i].CurrentState == Lesson.State.Locked) {
                lessons[i].CurrentState = Lesson.State.Open;
            }
        }
        SaveAvailableChords();
        SaveLocalLessonData();
        RebuildLessonList();
    }

    /// <summary>
    /// Resets the chords to those of the stages before the given stage, and opens Locked lessons up
    /// to and including it. UnlockStage(4) leaves the 8 chords of stages 1 to 3 and opens all
    /// lessons of stages 1 to 4, whose own chords then come from their videos. Any chords unlocked
    /// beyond that are dropped.
    /// </summary>
    public void UnlockStage(int stage)
    {
        Log.Message("Unlock all lessons up to stage " + stage);

        _availableChords.Clear();
        _availableChords.AddRange(GetAllChordsUpToStage(stage-1));
        onAvailableChordsUpdated.Invoke(_availableChords);
        
        for (int i = 0; i < lessons.Count; i++ ) {
            if (lessons[i].stage <= stage && lessons[i].CurrentState == Lesson.State.Locked) {
                lessons[i].CurrentState = Lesson.State.Open;
            }
        }
        SaveAvailableChords();
        SaveLocalLessonData();
        RebuildLessonList();
    }

    /// <summary>
    /// Builds the full path from scratch. Stage 1 lessons start Open and later ones Locked, while
    /// theory lessons start in the Theory state, which counts as complete. Ids must be unique,
    /// because sorting and migration match lessons by id. Ids 40 and 42 are absent, and
    /// GetNewLessonId maps saved lessons with those ids to 66 and 60.
    /// </summary>
    private void CreateNewLessonList() {

        lessons.Clear();
        lessons.Add (new VideoLesson ("Watch Intro Video", "intro", String.Empty, String.Empty, 1, 1, Lesson.State.Open));
        lessons.Add (new VideoLesson ("How to Play A Chord", "how_to_play_A", String.Empty, String.Empty, 2, 1, Lesson.State.Open));
        lessons.Add (new VideoLesson ("How to Play D Chord", "how_to_play_D", String.Empty, String.Empty, 3, 1, Lesson.State.Open));
        lessons.Add(new VideoLesson ("Anchor Finger Chord Changes", "anchor_finger_changes", String.Empty, String.Empty, 4, 1, Lesson.State.Open));
        lessons.Add(new VideoLesson ("Strumming On One", "strum_on_one", String.Empty, String.Empty, 5, 1, Lesson.State.Open));
        lessons.Add (new VideoLesson ("How to Play Along with this App", "how_to_play", String.Empty, String.Empty, 6, 1, Lesson.State.Open));
        lessons.Add(new SongPlayLesson ("Play 3 Easy Songs with A & D", "With 2 star self assessment or greater", 3, new string[]{"A", "D"}, 7, 1, Lesson.State.Open));
        lessons.Add(new VideoLesson ("Introduction to One Minute Changes Exercise", "one_minute_intro", String.Empty, String.Empty, 8, 1, Lesson.State.Open));
        lessons.Add(new OneMinuteLesson ("One Minute Changes with A & D", "With 20 switches or greater", new string[]{"A", "D"}, 9, 1, Lesson.State.Open));
        lessons.Add (new VideoLesson ("Introduction to Chord Beat Exercise", "beat_intro", String.Empty, String.Empty, 10, 1, Lesson.State.Open));
        lessons.Add (new BeatLesson ("Chord Beat Exercise with A & D", "With 20 BPM or greater", new string[]{"A", "D"}, 11, 1, Lesson.State.Open));
        lessons.Add(new VideoLesson ("3 Chords and the Truth", "3_chords_truth", String.Empty, String.Empty, 12, 1, Lesson.State.Open));
        lessons.Add(new VideoLesson ("Learn E", "learn_e", "E", "Unlocks Chord E", 13, 1, Lesson.State.Open));
        lessons.Add(new VideoLesson ("Anchors for A, D and E", "anchor_finger_changes_ADE", String.Empty, String.Empty, 14, 1, Lesson.State.Open));
        lessons.Add(new VideoLesson ("More One Minute Changes", "more_one_minute", String.Empty, String.Empty, 15, 1, Lesson.State.Open));
        lessons.Add(new OneMinuteLesson ("One Minute Changes with A, D & E", "With 20 switches or greater", new string[]{"A", "D", "E"}, 16, 1, Lesson.State.Open));
        lessons.Add (new BeatLesson ("Chord Beat Exercise with A, D & E", "With 20 BPM or greater", new string[]{"A", "D", "E"}, 17, 1, Lesson.State.Open));
        lessons.Add(new VideoLesson ("Loads of 3 Chord Awesome Songs", "loads_3_chord_songs", String.Empty, String.Empty, 18, 1, Lesson.State.Open));
        lessons.Add(new SongPlayLesson ("Play 3 Easy Songs with A, D & E", "With 2 star self assessment or greater", 3, new string[]{"A", "D", "E"}, 19, 1, Lesson.State.Open));
        lessons.Add (new VideoLesson ("Strumming On The Beats", "strumming_intro", String.Empty, String.Empty, 20, 1, Lesson.State.Open));
        lessons.Add(new SongPlayLesson ("Play 3 Songs with Strumming", "With 2 star self assessment or greater", 3, new string[]{"A", "D", "E"}, 21, 1, Lesson.State.Open));
        lessons.Add (new VideoLesson ("Watch Intro to Minor Chords", "intro_minor_chords", String.Empty, String.Empty, 22, 2, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Learn Em", "learn_em", "Em", "Unlocks Chord Em", 23, 2, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Learn Am", "learn_am", "Am", "Unlocks Chord Am", 24, 2, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Learn Dm", "learn_dm", "Dm", "Unlocks Chord Dm", 25, 2, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("More One Minute Changes 2", "even_more_one_minute", String.Empty, String.Empty, 26, 2, Lesson.State.Locked));
        lessons.Add(new OneMinuteLesson ("One Minute Changes with Learned Chords", "With 20 switches or greater", new string[] {"A", "D", "E", "Am", "Dm", "Em"}, 27, 2, Lesson.State.Locked));
        lessons.Add(new BeatLesson ("Chord Beat Exercise with Learned Chords", "With 20 BPM or greater", new string[]{"A", "D", "E", "Am", "Dm", "Em"}, 28, 2, Lesson.State.Locked));
        lessons.Add(new SongPlayLesson ("Play 3 Songs with Learned Chords", "With 2 star self assessment or greater", 3, new string[]{"A", "D", "E", "Am", "Dm", "Em"}, 29, 2, Lesson.State.Locked));
        lessons.Add (new VideoLesson ("How to Play Up Strums", "strums_with_up", String.Empty, String.Empty, 30, 2, Lesson.State.Locked));
        lessons.Add(new StrummingLesson ("Strumming Up After 3", "strum-8-4", 31, 2, Lesson.State.Locked));
        lessons.Add(new StrummingLesson ("Strumming Up After 2 and 3", "strum-8-3", 32, 2, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Song Strumming Revisited", "strumming_revisited", String.Empty, String.Empty, 33, 2, Lesson.State.Locked));
        lessons.Add (new VideoLesson ("Introduction to G and C", "intro_G_C", string.Empty, string.Empty, 34, 3, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Learn G", "learn_G", "G", "Unlocks Chord G", 35, 3, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Learn C", "learn_C", "C", "Unlocks Chord C", 36, 3, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("More One Minute Changes 3", "most_one_minute", String.Empty, String.Empty, 37, 3, Lesson.State.Locked));
        lessons.Add(new OneMinuteLesson ("One Minute Changes with Learned Chords", "With 20 switches or greater", new string[] {"A", "D", "E", "Am", "Dm", "Em", "G", "C"}, 38, 3, Lesson.State.Locked));
        lessons.Add(new BeatLesson ("Chord Beat Exercise with Learned Chords", "With 20 BPM or greater", new string[]{"A", "D", "E", "Am", "Dm", "Em", "G", "C"}, 39, 3, Lesson.State.Locked));
        lessons.Add(new SongPlayLesson ("Play 3 Songs with Learned Chords", "With 2 star self assessment or greater", 3, new string[]{"A", "D", "E", "Am", "Dm", "Em", "G", "C"}, 41, 3, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("G7, C7, B7 Chords", "stage_4_g7c7b7", "G7,C7,B7", "Unlocks Chords G7, C7, and B7", 43, 4, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Fmaj7 Chord", "stage_4_fmaj7", "Fmaj7", "Unlocks Chord Fmaj7", 44, 4, Lesson.State.Locked));
        lessons.Add(new OneMinuteLesson ("One Minute Changes with Learned Chords", "With 20 switches or greater", new string[] {"G7", "C7", "B7", "Fmaj7"}, 45, 4, Lesson.State.Locked));
        lessons.Add(new BeatLesson ("Chord Beat Exercise with Learned Chords", "With 20 BPM or greater", new string[]{"G7", "C7", "B7", "Fmaj7"}, 46, 4, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Rhythm Guitar Basics", "stage_4_rhythmgtrbasics", String.Empty, String.Empty, 47, 4, Lesson.State.Locked));
        lessons.Add(new StrummingLesson ("Shoot 'Em Ups Strumming Exercise", "strum-8-2", 48, 4, Lesson.State.Locked));
        lessons.Add(new StrummingLesson ("Up After 2 and 3 Strumming Exercise", "strum-8-3", 49, 4, Lesson.State.Locked));
        lessons.Add(new SongPlayLesson ("Play 3 Songs with Learned Chords", "With 2 star self assessment or greater", 3, new string[]{"A", "D", "E", "Am", "Dm", "Em", "G", "C", "Fmaj7"}, 50, 4, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Congratulations", "stage_4_new_congratulations_next_stage", String.Empty, "Halfway done, stepping up", 51, 4, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("A7, E7, D7 Chords", "stage_5_learn_a7e7d7", "A7,E7,D7", "Unlocks Chords A7, E7, and D7", 52, 5, Lesson.State.Locked));
        lessons.Add(new OneMinuteLesson ("One Minute Changes with Learned Chords", "With 20 switches or greater", new string[] {"A7", "E7", "D7"}, 53, 5, Lesson.State.Locked));
        lessons.Add(new BeatLesson ("Chord Beat Exercise with Learned Chords", "With 20 BPM or greater", new string[]{"A7", "E7", "D7"}, 54, 5, Lesson.State.Locked));
        lessons.Add(new TheoryLesson ("Note Circle Intro", "stage_5_chromatic_scale", String.Empty, 55, 5, Lesson.State.Theory));
        lessons.Add(new VideoLesson ("Air Changes", "stage_5_air_change", String.Empty, String.Empty, 56, 5, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Rhythm Guitar Basics", "stage_5_rhythm_gtr_triplets", String.Empty, String.Empty, 57, 5, Lesson.State.Locked));
        lessons.Add(new StrummingLesson ("Basic Shuffle Strumming Exercise", "strum-12-0", 58, 5, Lesson.State.Locked));
        lessons.Add(new SongPlayLesson ("Play 3 Songs with Learned Chords", "With 2 star self assessment or greater", 3, new string[]{"A", "D", "E", "Am", "Dm", "Em", "G", "C", "G7", "C7", "B7", "Fmaj7", "A7", "E7", "D7"}, 59, 5, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Learn F", "learn_f", "F", "Unlocks Chord F", 60, 6, Lesson.State.Locked));
        lessons.Add(new OneMinuteLesson ("One Minute Changes with Learned Chords", "With 20 switches or greater", new string[] {"F"}, 61, 6, Lesson.State.Locked));
        lessons.Add(new BeatLesson ("Chord Beat Exercise with Learned Chords", "With 20 BPM or greater", new string[]{"F"}, 62, 6, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Intro to Capo Exercise", "stage_6_capo_exercise", "CAPO", "Unlocks Capo", 63, 6, Lesson.State.Locked));
        lessons.Add(new CapoLesson ("Capo Exercise", 64, 6, Lesson.State.Locked));
        lessons.Add(new TheoryLesson ("Picking Exercise Introduction", "stage_6_intro_picking_exercise", String.Empty, 65, 6, Lesson.State.Theory));
        lessons.Add(new StrummingLesson ("Strumming Old Faithful", "strum-8-1", 66, 6, Lesson.State.Locked));
        lessons.Add(new SongPlayLesson ("Play 3 Songs with Learned Chords", "With 2 star self assessment or greater", 3, new string[]{"A", "D", "E", "Am", "Dm", "Em", "G", "C", "G7", "C7", "B7", "Fmaj7", "A7", "E7", "D7", "F"}, 67, 6, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Power Chords 1", "stage_7_intro_powerchords", "E5, F5, G5", "Unlocks Chord Power Chords E5, F5, and G5", 68, 7, Lesson.State.Locked));
        lessons.Add(new BeatLesson ("Beat Exercise for Power Chords 1", "With 20 BPM or greater", new string[]{"E5", "F5", "G5"}, 69, 7, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Asus, Dsus, Esus Chords", "stage_7_learn_asusesusdsus", "Asus2, Asus4, Dsus2, Dsus4, Esus4", "Unlocks Chords Asus, Dsus, and Esus", 70, 7, Lesson.State.Locked));
        lessons.Add(new OneMinuteLesson ("One Minute Changes with Learned Chords", "With 20 switches or greater", new string[] {"Asus2", "Asus4", "Dsus2", "Dsus4", "Esus4"}, 71, 7, Lesson.State.Locked));
        lessons.Add(new BeatLesson ("Chord Beat Exercise with Learned Chords", "With 20 BPM or greater", new string[]{"Asus2", "Asus4", "Dsus2", "Dsus4", "Esus4"}, 72, 7, Lesson.State.Locked));
        lessons.Add(new TheoryLesson ("Rhythm Basics: Strum With a Bass Note", "stage_7_rhythm_bass_du", String.Empty, 73, 7, Lesson.State.Theory));
        lessons.Add(new VideoLesson ("Minor Pentatonic Scale ", "stage_7_minor_pentatonic", String.Empty, String.Empty, 74, 7, Lesson.State.Locked));
        lessons.Add(new SongPlayLesson ("Play 3 Songs with Learned Chords", "With 2 star self assessment or greater", 3, new string[]{"A", "D", "E", "Am", "Dm", "Em", "G", "C", "G7", "C7", "B7", "Fmaj7", "A7", "E7", "D7", "F", "E5", "F5", "G5", "Asus2", "Asus4", "Dsus2", "Dsus4", "Esus4"}, 75, 7, Lesson.State.Locked));
        lessons.Add(new TheoryLesson ("G Chords Variations", "stage_8_g_variations", String.Empty, 76, 8, Lesson.State.Theory));
        lessons.Add(new VideoLesson ("Basic Finger Picking", "stage_8_basic_finger_picking", String.Empty, String.Empty, 77, 8, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Intro to Finger Picking Interactive Exercise", "stage_8_interactive_picking_exercise", String.Empty, String.Empty, 78, 8, Lesson.State.Locked));
        lessons.Add(new FingerPickingLesson ("Basic Fingerstyle Pattern 1 Exercise (slow)", "pluck-4-0", 79, 8, Lesson.State.Locked));
        lessons.Add(new FingerPickingLesson ("Basic Fingerstyle Pattern 2 Exercise (slow)", "pluck-4-1", 80, 8, Lesson.State.Locked));
        lessons.Add(new FingerPickingLesson ("Basic Fingerstyle Pattern 3 Exercise", "pluck-6-0", 81, 8, Lesson.State.Locked));
        lessons.Add(new VideoLesson ("Intro to 12 Bar Blues Style", "stage_8_12_bar_blues_style", String.Empty, String.Empty, 82, 8, Lesson.State.Locked));
        lessons.Add(new TheoryLesson ("Minor Pentatonic Picking Exercise", "stage_8_pentatonic_picking_exercise", String.Empty, 83, 8, Lesson.State.Theory));
        lessons.Add(new VideoLesson ("Power Chords 2", "stage_8_power_chords_2", "A5, B5, C5, D5", "Unlocks Chord Power Chords A5, B5, C5, and D5", 84, 8, Lesson.State.Locked));
        lessons.Add(new BeatLesson ("Chord Beat Exercise with Power Chords 2", "With 20 BPM or greater", new string[]{"A5", "B5", "C5", "D5"}, 85, 8, Lesson.State.Locked));
        lessons.Add(new SongPlayLesson ("Play 3 Songs with Learned Chords and styles", "With 2 star self assessment or greater", 3, new string[]{"A", "D", "E", "Am", "Dm", "Em", "G", "C", "G7", "C7", "B7", "Fmaj7", "A7", "E7", "D7", "F", "E5", "F5", "G5", "Asus2", "Asus4", "Dsus2", "Dsus4", "Esus4", "A5", "B5", "C5", "D5"}, 86, 8, Lesson.State.Locked));
        lessons.Add(new TheoryLesson ("Power chord shifts and palm mutes", "stage_9_power_chords_shift_mute", String.Empty, 87, 9, Lesson.State.Theory));
        lessons.Add(new VideoLesson ("Applied fingerstyle patterns ", "stage_9_applied_fingerstyle_patterns", String.Empty, String.Empty, 88, 9, Lesson.State.Locked));
        lessons.Add(new FingerPickingLesson ("Applied Fingerstyle Pattern 1 Exercise", "pluck-8-2", 89, 9, Lesson.State.Locked));
        lessons.Add(new FingerPickingLesson ("Applied Fingerstyle Pattern 2 Exercise", "pluck-8-3", 90, 9, Lesson.State.Locked));
        lessons.Add(new FingerPickingLesson ("Basic 6/8 Fingerstyle Pattern Exercise", "pluck-6-0", 91, 9, Lesson.State.Locked));
        lessons.Add(new TheoryLesson ("12 bar Blues variations", "stage_9_12_bar_blues_variation", String.Empty, 92, 9, Lesson.State.Theory));
        lessons.Add(new TheoryLesson ("Minor pentatonic pattern", "stage_9_minor_pentatonic_pattern", String.Empty, 93, 9, Lesson.State.Theory));
        lessons.Add(new VideoLesson ("Basic Blues Improvisation", "stage_9_basic_blues_improvisation", String.Empty, String.Empty, 94, 9, Lesson.State.Locked));
        lessons.Add(new CustomSongLesson ("12 bar blues jamming exercise 1", "12_Bar_Blues_in_A_Major", 95, 9, Lesson.State.Locked));
        lessons.Add(new CustomSongLesson ("12 bar blues jamming exercise 2", "12_Bar_Blues_in_D_Major", 96, 9, Lesson.State.Locked));
        lessons.Add(new CustomSongLesson ("12 bar blues jamming exercise 3", "12_Bar_Blues_in_E_Major", 97, 9, Lesson.State.Locked));
        lessons.Add(new SongPlayLesson ("Play 3 Songs with learned techniques", "With 2 star self assessment or greater", 3, new string[]{"A", "D", "E", "Am", "Dm", "Em", "G", "C", "G7", "C7", "B7", "Fmaj7", "A7", "E7", "D7", "F", "E5", "F5", "G5", "Asus2", "Asus4", "Dsus2", "Dsus4", "Esus4", "A5", "B5", "C5", "D5"}, 98, 9, Lesson.State.Locked));
        // Sorting by id sets the order that rows, stage starts and indexes follow, whatever the
        // order of the Add calls.
        lessons.Sort((x, y) => x.id.CompareTo(y.id));
    }

    /// <summary>
    /// Writes the path as a JSON step graph to Scheme.json under the persistent data path; the
    /// Conditional attribute removes calls to it unless EXPORT_LEARNING_PATH is defined. Each
    /// lesson becomes a step. Whenever the stage changes, a stage step is inserted that depends on
    /// every step of the finished stage. Each later step depends on the latest stage step and on
    /// the steps that taught its required chords.
    /// </summary>
    [System.Diagnostics.Conditional("EXPORT_LEARNING_PATH")]
    private void ExportScheme(List<Lesson> lessons) {
        var lessonStateJSON = JSONNode.Parse ("{}");
        var stepForChord = new Dictionary<string, string> ();
        var learnedChords = new List<string> ();
        // Collects the uids of the current stage's steps, which become the stage step's
        // dependencies.
        var currentStageChords = new List<string> ();
        var stage = 1;
        var prevStageUid = (string) null;
        var stepIndex = 0;
        foreach (var lesson in lessons) {
            // Add chords of last stage
            Log.Message($"Processing lesson {lesson.id} {lesson.description} {UnifiedTypeForLesson (lesson)}");
            // On a stage change, the finished stage's step is written at the current index, so
            // stage steps and lesson steps share one sequence. The chords learned within the stage
            // are then forgotten, while stepForChord keeps every chord ever taught.
            if (lesson.stage != stage) { 
                lessonStateJSON["steps"][stepIndex] = CreateStage(stage, currentStageChords);
                stage = lesson.stage;
                prevStageUid = lessonStateJSON["steps"][stepIndex]["uid"];
                learnedChords.Clear();
                currentStageChords.Clear();
                stepIndex++;
            }
            var uid = lesson.id.ToString();
            var type = UnifiedTypeForLesson(lesson);
            var unlockedChord = (lesson as VideoLesson)?.unlockedChord;
            currentStageChords.Add(uid);
            // Lessons 2 and 3 teach A and D but carry no unlocked chord in their data, so they are
            // exported as chord lessons here.
            switch (uid) {
                case "2":
                    type = "melnovel.step.ChordVideoLesson";
                    unlockedChord = "A";
                    break;
                case "3":
                    type = "melnovel.step.ChordVideoLesson";
                    unlockedChord = "D";
                    break;
            }
            lessonStateJSON["steps"][stepIndex]["uid"] = uid;
            lessonStateJSON["steps"][stepIndex]["type"] = type;
            lessonStateJSON["steps"][stepIndex]["title"] = lesson.description;
            lessonStateJSON["steps"][stepIndex]["description"] = lesson.secondaryInfo;
            // Stage 1 steps have no requirements; steps in later stages require the subscription.
            lessonStateJSON["steps"][stepIndex]["requirements"] = JSONNode.Parse(stage == 1 ? "[]" : "[ \"mellevel.Subscription\" ]");
            lessonStateJSON["steps"][stepIndex]["dependencies"] = JSONNode.Parse("[]");
            switch (type) {
                case "melnovel.step.CapoExercise":
                    lessonStateJSON["steps"][stepIndex]["dependencies"] = JSONNode.Parse("[]");
                    lessonStateJSON["steps"][stepIndex]["requiredActivityCount"] = @"1";
                    break;
                case "melnovel.step.ChordVideoLesson":
                    var newChords = Trimmed(unlockedChord.Split(","));
                    foreach (var chord in newChords) {
                        stepForChord[chord] = uid;
                        learnedChords.Add(chord);
                    }
                    lessonStateJSON["steps"][stepIndex]["requiredActivityCount"] = @"1";
                    lessonStateJSON["steps"][stepIndex]["chords"] = JSONArray(newChords.Sorted());
                    lessonStateJSON["steps"][stepIndex]["videoId"] = (lesson as VideoLesson).videoId;
                    break;
                case "melnovel.step.FingerPickingExercise":
                    lessonStateJSON["steps"][stepIndex]["requiredActivityCount"] = @"1";
                    lessonStateJSON["steps"][stepIndex]["pluckId"] = (lesson as FingerPickingLesson).pluckId;
                    break;
                case "melnovel.step.StrummingExercise":
                    lessonStateJSON["steps"][stepIndex]["requiredActivityCount"] = @"1";
                    lessonStateJSON["steps"][stepIndex]["strumId"] = (lesson as StrummingLesson).strumId;
                    break;
                case "melnovel.step.ChordBeatExercise":
                    // Requirement chords are the lesson's chords taught within the current stage.
                    // For stage 2's beat lesson, id 28, those are Am, Dm and Em, and its
                    // dependencies are their teaching steps 24, 25 and 23, each listed once.
                    var requirementChords = RequirementChords((lesson as BeatLesson).requiredChords, learnedChords).Sorted();
                    lessonStateJSON["steps"][stepIndex]["dependencies"] = JSONArray(DependenciesForChords(requirementChords, stepForChord));
                    lessonStateJSON["steps"][stepIndex]["requiredActivityCount"] = @"1";
                    lessonStateJSON["steps"][stepIndex]["requirementChords"] = JSONArray(requirementChords);
                    lessonStateJSON["steps"][stepIndex]["optionalChords"] = JSONArray(stepForChord.Keys.Sorted());
                    break;
                case "melnovel.step.OneMinuteChangesExercise":
                    var requiredChords = RequirementChords((lesson as OneMinuteLesson).requiredChords, learnedChords).Sorted();
                    lessonStateJSON["steps"][stepIndex]["dependencies"] = JSONArray(DependenciesForChords(requiredChords, stepForChord));
                    lessonStateJSON["steps"][stepIndex]["requirementChords"] = JSONArray(requiredChords);
                    lessonStateJSON["steps"][stepIndex]["optionalChords"] = JSONArray(stepForChord.Keys.Sorted());
                    lessonStateJSON["steps"][stepIndex]["requiredActivityCount"] = @"1";
                    break;
                case "melnovel.step.SongPlayExercise":
                    var requiredSongChords = RequirementChords((lesson as SongPlayLesson).requiredChords, learnedChords).Sorted();
                    lessonStateJSON["steps"][stepIndex]["dependencies"] = JSONArray(DependenciesForChords(requiredSongChords, stepForChord));
                    lessonStateJSON["steps"][stepIndex]["requirementChords"] = JSONArray(requiredSongChords);
                    lessonStateJSON["steps"][stepIndex]["optionalChords"] = JSONArray(stepForChord.Keys.Sorted());
                    lessonStateJSON["steps"][stepIndex]["requiredActivityCount"] = (lesson as SongPlayLesson).songPlaysRequired.ToString();
                    lessonStateJSON["steps"][stepIndex]["categories"] = JSONNode.Parse($@"[ ""Stage {stage}"" ]");
                    break;
                case "melnovel.step.CustomSongExercise":
                    lessonStateJSON["steps"][stepIndex]["requiredActivityCount"] = @"1";
                    lessonStateJSON["steps"][stepIndex]["songId"] = (lesson as CustomSongLesson).xmlName.ToLower();
                    break;
                case "melnovel.step.VideoLesson":
                    if (lesson is VideoLesson) {
                        lessonStateJSON["steps"][stepIndex]["requiredActivityCount"] = @"1";
                        lessonStateJSON["steps"][stepIndex]["videoId"] = (lesson as VideoLesson).videoId;
                    }
                    else if (lesson is TheoryLesson) {
                        lessonStateJSON["steps"][stepIndex]["requiredActivityCount"] = @"0";
                        lessonStateJSON["steps"][stepIndex]["videoId"] = (lesson as TheoryLesson).videoId;
                    }
                    break;
            }
            // Adds the latest stage step to whatever dependencies the switch set, so every step
            // after stage 1 waits on the stage before it.
            if (prevStageUid != null) {
                lessonStateJSON["steps"][stepIndex]["dependencies"].AsArray.Add(new JSONString(prevStageUid));
                Log.Message((string)(JSONNode)new JSONString(prevStageUid));
            }
            stepIndex++;
        }
        // The last stage never sees a stage change, so its stage step is added after the loop.
        lessonStateJSON["steps"][stepIndex] = CreateStage(stage, currentStageChords);
        Log.Message((string)lessonStateJSON["steps"][stepIndex]);
        var json = JSONPrettyPrint.Prettify(lessonStateJSON.ToString ());
        Log.Message($"{Application.persistentDataPath}/Scheme.json:\n{json}");
        System.IO.File.WriteAllText (Application.persistentDataPath + "/Scheme.json", json);
    }

    /// <summary>
    /// Builds the step that closes a stage, with uid stage_N. Its dependencies are the uids of that
    /// stage's steps, and it needs no activity of its own.
    /// </summary>
    private JSONNode CreateStage(int stage, List<string> dependencies) {
        var stageNode = JSONNode.Parse("{}");
        stageNode["uid"] = $"stage_{stage}";
        stageNode["type"] = "melnovel.step.Stage";
        stageNode["title"] = $"Stage {stage}";
        stageNode["description"] = "Complete all lessons to unlock the next stage";
        stageNode["dependencies"] = JSONArray(dependencies);
        stageNode["requiredActivityCount"] = "0";
        return stageNode;
    }

    /// <summary>
    /// Copies the strings in order into a new JSON array node.
    /// </summary>
    private JSONNode JSONArray(IEnumerable<string> items) {
        var jsonArray = JSONNode.Parse ("[]");
        var index = 0;
        foreach (var item in items) {
            jsonArray[index++] = item;
        }
        return jsonArray;
    }

    /// <summary>
    /// Lazily yields the trimmed required chords that appear in learned, keeping the required
    /// order. Chords not yet learned are dropped.
    /// </summary>
    private IEnumerable<string> RequirementChords(IEnumerable<string> required, IEnumerable<string> learned) {
        var learnedChords = new HashSet<string>(learned);
        foreach (var chord in Trimmed(required)) {
            if (learnedChords.Contains(chord)) {
                yield return chord;
            }
        }
    }

    /// <summary>
    /// Maps each chord to the uid of the step that taught it and yields each uid once, in
    /// first-seen order. The lookup throws for a chord with no entry. Callers pass only chords from
    /// RequirementChords, and each of those was recorded in the map when it was learned.
    /// </summary>
    private IEnumerable<string> DependenciesForChords(IEnumerable<string> chords, Dictionary<string, string> chordToStepUid) {
        var visited = new HashSet<string>();
        foreach (var chord in chords) {
            Log.Message("Get dependency for chord '" + chord + "'");
            var uid = chordToStepUid[chord];
            if (!visited.Contains(uid)) {
                visited.Add(uid);
                yield return uid;
            }
        }
    }

    private IEnumerable<string> Trimmed(IEnumerable<string> strings) {
        foreach (var str in strings) {
            yield return str.Trim();
        }
    }

    /// <summary>
    /// Picks the export type name by exact lesson type. Video lessons that unlock chords become
    /// chord lessons, while those unlocking nothing or whose first token is "CAPO" stay plain
    /// videos. An unlisted type gives an empty string, which matches no case in the export switch.
    /// </summary>
    private string UnifiedTypeForLesson(Lesson lesson) {
        if (lesson.GetType () == typeof(BeatLesson)) {
            return "melnovel.step.ChordBeatExercise";
        }
        if (lesson.GetType () == typeof(CapoLesson)) {
            return "melnovel.step.CapoExercise";
        }
        if (lesson.GetType () == typeof(CustomSongLesson)) {
            return "melnovel.step.CustomSongExercise";
        }
        if (lesson.GetType () == typeof(FingerPickingLesson)) {
            return "melnovel.step.FingerPickingExercise";
        }
        if (lesson.GetType () == typeof(OneMinuteLesson)) {
            return "melnovel.step.OneMinuteChangesExercise";
        }
        if (lesson.GetType () == typeof(SongPlayLesson)) {
            return "melnovel.step.SongPlayExercise";
        }
        if (lesson.GetType () == typeof(StrummingLesson)) {
            return "melnovel.step.StrummingExercise";
        }
        if (lesson.GetType () == typeof(TheoryLesson)) {
            return "melnovel.step.VideoLesson";
        }
        if (lesson.GetType () == typeof(VideoLesson)) {
            var videoLesson = lesson as VideoLesson;
            var unlockedChords = videoLesson.unlockedChord.Split (",");
            if (videoLesson.unlockedChord == String.Empty) {
                return "melnovel.step.VideoLesson";
            }
            if (unlockedChords.First() == "CAPO") {
                return "melnovel.step.VideoLesson";
            }
            return "melnovel.step.ChordVideoLesson";
        }
        return "";
    }

    /// <summary>
    /// Asks for confirmation first; the callback clears all saved data and then closes the dialog.
    /// </summary>
    public void ClearLessonDataWithConfirmation()
    {
        OverlayController.Instance.ShowOverlay(OverlayType.Standard, "reset_lessons_popup",
            string.Empty, "This will reset all completed lessons and cannot be undone. Are you sure?", string.Empty,
            "Yes",
            "No", false, null, null, null,
            () =>
            {
                ClearLessonData();
                OverlayController.Instance.Dismiss();
            });
    }

    /// <summary>
    /// Deletes all local files, profile results included, and blanks the stored chords so they fall
    /// back to A and D. The reload then finds no saved video lessons, builds a fresh path and
    /// stamps the current version. The recheck runs in background mode, so no popup appears, and
    /// the new path isn't written to disk here.
    /// </summary>
    public void ClearLessonData() {
        LocalData.DeleteAllLocalFiles();

        PlayerPrefs.SetString(availableChordsKey, string.Empty);
        LoadAvailableChords();

        LoadLocalLessonData();
        CheckLockedStatusForAllLessons(true);
        RebuildLessonList();
    }

    /// <summary>
    /// Restores lessons and profile results from per-type local files. With no saved video lessons,
    /// a fresh path is created. A saved path of the current version has all its types merged and
    /// sorted by id. An older version gets a fresh path, and MigrateLessonData copies the saved
    /// states onto it by id.
    /// </summary>
    public void LoadLocalLessonData() {
        loadedPathVersion = PlayerPrefs.GetInt(MELNOVEL_PATH_VERSION_KEY, 0);

        var videoLessons = LoadLessonData<VideoLesson>();
        var oneMinuteLessons = LoadLessonData<OneMinuteLesson>();
        var songPlayLessons = LoadLessonData<SongPlayLesson>();
        var beatLessons = LoadLessonData<BeatLesson>();
        var strummingLessons = LoadLessonData<StrummingLesson>();
        var theoryLessons = LoadLessonData<TheoryLesson>();
        var customSongLessons = LoadLessonData<CustomSongLesson>();
        var fingerPickingLessons = LoadLessonData<FingerPickingLesson>();
        var capoLessons = LoadLessonData<CapoLesson>();
            
        profileLog.Clear();
        // Profile results are reloaded on every call, so profileLog keeps no entries from before.
        List<AdvancedBeatExercise> beatResults = LoadLessonData<AdvancedBeatExercise>();
        List<Advanced1MinuteChanges> oneminResults = LoadLessonData<Advanced1MinuteChanges>();
       

        profileLog.AddRange(beatResults.ToArray());
        profileLog.AddRange(oneminResults.ToArray());


        // Video lessons mark whether any path was saved, since every path contains them.
        if (videoLessons.Count <= 0) {
            // create a new list of lessons and save it as the local file if it has none.
            CreateNewLessonList();

            // A freshly built path already has the current layout, so the version is stamped
            // straight away.
            PlayerPrefs.SetInt(MELNOVEL_PATH_VERSION_KEY, CURRENT_PATH_VERSION);
        } else {
            if (loadedPathVersion == CURRENT_PATH_VERSION) {
                lessons.Clear();
                lessons.AddRange(videoLessons.ToArray());
                lessons.AddRange(oneMinuteLessons.ToArray());
                lessons.AddRange(songPlayLessons.ToArray());
                lessons.AddRange(beatLessons.ToArray());
                lessons.AddRange(strummingLessons.ToArray());
                lessons.AddRange(theoryLessons.ToArray());
                lessons.AddRange(customSongLessons.ToArray());
                lessons.AddRange(fingerPickingLessons.ToArray());
                lessons.AddRange(capoLessons.ToArray());
                lessons.Sort((x, y) => x.id.CompareTo(y.id));
            } else {
                Debug.Log("User had old data: " + loadedPathVersion + " while newest is : " + CURRENT_PATH_VERSION);
                // The fresh list is built first so migration has target lessons to copy states
                // into.
                CreateNewLessonList();
                // Each migration call runs LessonWasCompleted, so unlocks are rechecked and all
                // files saved after each type.
                MigrateLessonData<VideoLesson>(videoLessons);
                MigrateLessonData<OneMinuteLesson>(oneMinuteLessons);
                MigrateLessonData<SongPlayLesson>(songPlayLessons);
                MigrateLessonData<BeatLesson>(beatLessons);
                MigrateLessonData<StrummingLesson>(strummingLessons);

                // We don't migrate theory lessons. If they have been out while a lesson is not released they will be stuck there forever.

                MigrateLessonData<CustomSongLesson>(customSongLessons);
                MigrateLessonData<FingerPickingLesson>(fingerPickingLessons);
                MigrateLessonData<CapoLesson>(capoLessons);
                PlayerPrefs.SetInt(MELNOVEL_PATH_VERSION_KEY, CURRENT_PATH_VERSION);
            }
        }
    }

    /// <summary>
    /// Copies each saved lesson's state onto the new lesson with the same id, after mapping moved
    /// ids. Targets that are now theory lessons are skipped, so they keep their Theory state. Every
    /// matched index, whatever its state, goes to LessonWasCompleted, which rechecks unlocks and
    /// saves.
    /// </summary>
    private void MigrateLessonData<T>(List<T> oldLessonData) {
        if (oldLessonData.Count > 0) {
            var indexesToComplete = new List<int>();
            for (int i = 0; i < oldLessonData.Count; i++) {
                var oldLesson = oldLessonData[i] as Lesson;

                var newIdConverted = GetNewLessonId(oldLesson.id);
                var newLesson = lessons.Find(p => p.id == newIdConverted);
                if (newLesson != null && newLesson.GetType() != typeof(TheoryLesson)) {
                    if (oldLesson.CurrentState == Lesson.State.Theory) {
                        // if the user had Theory Lesson as State but we move to real lesson we correct
                        // it here to regular lesson so it can be opened
                        oldLesson.CurrentState = Lesson.State.Open;
                    }
                    newLesson.CurrentState = oldLesson.CurrentState;
                    indexesToComplete.Add(lessons.IndexOf(newLesson));
                }
            }
            LessonWasCompleted(indexesToComplete);
        }
    }

    /// <summary>
    /// Saved lessons with id 40 now live at 66, and those with id 42 at 60. All other ids are
    /// unchanged.
    /// </summary>
    private int GetNewLessonId(int oldLessonId) {
        var oldAndNewLessonIds = new Dictionary<int, int>() {
            {40, 66},
            {42, 60}
        };

        return oldAndNewLessonIds.Keys.Contains(oldLessonId) ? oldAndNewLessonIds[oldLessonId] : oldLessonId;
    }

    /// <summary>
    /// Each type has its own file, named by the type's full name. A missing file or empty text
    /// gives an empty list.
    /// </summary>
    private List<T> LoadLessonData<T>() {
        // loads lesson data from a local JSON file that the user has made.
        if (!LocalData.FileExists(typeof(T).ToString())) {
            return new List<T>();
        }
        
        string json = LocalData.LoadTextFromFile (typeof(T).ToString ());
        if (json != string.Empty) {
            JSONList videoList = JSONList.CreateFromJson(json);
            return LocalData.ReadJSONListToListObjects<T>(videoList);
        } else {
            return new List<T>();
        }
    }

    /// <summary>
    /// Rewrites every per-type file from the current lessons and profileLog. Each lesson lands in
    /// exactly one file, chosen by its exact type.
    /// </summary>
    void SaveLocalLessonData() {
        SaveLessonData<VideoLesson> ();
        SaveLessonData<OneMinuteLesson> ();
        SaveLessonData<SongPlayLesson> ();
        SaveLessonData<BeatLesson> ();
        SaveLessonData<StrummingLesson> ();
        SaveLessonData<TheoryLesson> ();
        SaveLessonData<CustomSongLesson> ();
        SaveLessonData<FingerPickingLesson> ();
        SaveLessonData<CapoLesson> ();

        SaveProfileData<AdvancedBeatExercise>();
        SaveProfileData<Advanced1MinuteChanges>();
        
    }
    
    /// <summary>
    /// Serializes the profile entries of exactly type T into T's file. A failed write is only
    /// logged.
    /// </summary>
    void SaveProfileData<T>()
    {
        List<T> currentList = new List<T>();
        for (int i = 0; i < profileLog.Count; i++)
        {
            if (profileLog[i].GetType() == typeof(T))
            {
                currentList.Add((T)Convert.ChangeType(profileLog[i], typeof(T)));
            }
        }

        string json = JsonUtility.ToJson(new JSONList() { jsonList = LocalData.ConvertToJSONList(currentList) });

        bool success = LocalData.SaveTextToFile(typeof(T).ToString(), json);

        if (!success)
        {
            Debug.Log("Saving user data failed");
        }
    }
    
    /// <summary>
    /// Same as SaveProfileData but over lessons. The exact-type filter means the conversion target
    /// always matches the object's own type.
    /// </summary>
    void SaveLessonData<T>() {

        List<T> currentList = new List<T>();
        for (int i = 0; i < lessons.Count; i++) {
            if (lessons[i].GetType () == typeof(T)) {
                currentList.Add((T)Convert.ChangeType (lessons [i], typeof(T)));
            }
        }

        string json = JsonUtility.ToJson(new JSONList { jsonList = LocalData.ConvertToJSONList(currentList) });
        bool success = LocalData.SaveTextToFile(typeof(T).ToString(), json);

        if (!success) {
            Debug.Log ("Saving user data failed");
        }
    }
    
    /// <summary>
    /// Reads the comma-joined chords. A stored string of one character or less, including a lone
    /// chord such as "A", falls back to the default A and D. Listeners are notified either way.
    /// </summary>
    void LoadAvailableChords() {
        if (PlayerPrefs.GetString(availableChordsKey, string.Empty).Length > 1) {
            var rawString = PlayerPrefs.GetString(availableChordsKey, string.Empty);
            string[] chordsSplit = rawString.Split(',');
            _availableChords = new List<string>(chordsSplit);
        } else {
            _availableChords = new List<string>(){"A", "D"};
        }
        onAvailableChordsUpdated.Invoke(_availableChords);
    }

    /// <summary>
    /// Stores the chords joined by commas, the form LoadAvailableChords splits again.
    /// </summary>
    void SaveAvailableChords() {
        PlayerPrefs.SetString(availableChordsKey, String.Join(",", _availableChords.ToArray()));
    }
    
    /// <summary>
    /// Keeps one profile entry per type and name, moved to the end of the list on each update. A
    /// better score replaces the old entry and adds up the tries; otherwise the old entry stays,
    /// gains one try and takes the new timestamp. Example: with an old score of 30 and 2 tries, a
    /// new 25 with 1 try leaves the old entry at 3 tries. A new 35 with 1 try replaces it, also
    /// with 3 tries. Everything is then saved.
    /// </summary>
    public void VerifyProfileEntry(ProfileLog entry) {
        var prevEntry = profileLog.FindIndex(x => x.GetType() == entry.GetType() && x.name == entry.name);
        if (prevEntry >= 0) {
            if (profileLog[prevEntry].score < entry.score) {
                entry.tries += profileLog[prevEntry].tries;
                profileLog.RemoveAt(prevEntry);
                profileLog.Add(entry);
            } else {
                profileLog[prevEntry].tries++;
                profileLog[prevEntry].timeStamp = entry.timeStamp;
                // Adding before removing keeps prevEntry valid. The entry appears twice for a
                // moment, and the earlier copy at prevEntry is then removed.
                profileLog.Add(profileLog[prevEntry]);
                profileLog.RemoveAt(prevEntry);
            }
        } else {
            profileLog.Add(entry);
        }
        SaveLocalLessonData();
    }
}
