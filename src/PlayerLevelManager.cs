/*
 * Turns timed song practice into experience and works out the player's level tier. Other
 * components report song start, pause, resume and end. Update adds frame time only while a song is
 * playing and hasn't been disabled, and RewardXpPointsForPlaytime closes the song, picks a
 * multiplier from the current chord level, raises onExperienceRewarded and reports the played
 * song to GuitarDiaryManager (daily goal, streak, song plays, song skills). Level and experience
 * are read from GuitarDiaryManager, and the tier is cached until that manager reports a level
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This class manages player experience and level  thresholds.
/// </summary>
public class PlayerLevelManager : MonoBehaviour
{
    
    public enum RewardType
    {
        CustomFretboard
    }

    /// <summary>
    /// Event called after the player is rewarded experience points for the amount of time he played.
    /// </summary>
    [Serializable]
    public class OnExperienceRewarded : UnityEvent<LevelAdvancement> {}

    /// <summary>
    /// Event called after the player levels up.
    /// </summary>
    [Serializable]
    public class OnLevelAchieved : UnityEvent<List<LevelAdvancement>> {}
        
    /// <summary>
    /// Struct to hold the results of a rewarding action.
    /// </summary>
    public struct LevelAdvancement
    {
        public int level;
        public double currentExp;
        public double newExp;
        public double requiredToLevelExp;
        public PlayerLevelTier playerTier;
    }
    
    [Serializable]
    public class PlayerLevelTier
    {
        public string tierTitle;
        public Color tierColor;
        public int tier;
        public int requiredLevelToAchieve;
        public Sprite tierTitleSprite;
        public Sprite tierTitleSpriteBlur;
        public PlayerLevelTier nextTier;
        /// <summary>
        /// Filled in Awake for tiers whose reward type is CustomFretboard.
        /// </summary>
        public IRewardManager rewardManager;
        public RewardType rewardType;
    }

    public OnExperienceRewarded onExperienceRewarded;
    public OnLevelAchieved onLevelAchieved;
    public PlayerLevelTier[] playerTiers;
    private PlayerLevelTier _currentTier;
    public FretboardCustomizationManager fretboardCustomizationManager;

    private float currentSongPlayTime;
    private bool playing;
    private bool nextSongDisabled;

    [SerializeField] public float easyChordXPFactor = 1f;
    [SerializeField] public float mediumChordXPFactor = 1.1f;
    [SerializeField] public float hardChordXPFactor = 1.2f;
    [SerializeField] public float advancedChordXPFactor = 1.3f;

    public PlayerLevelTier currentTier
    {
        get
        {
            // Picks the tier with the highest tier number among those whose required level the
            // player has reached, whatever the array order. If no tier qualifies, the result stays
            // null and the search repeats on every read.
            if (_currentTier == null)
            {
                var level = GuitarDiaryManager.Instance().GetPlayerLevel();
                for (var i = 0; i < playerTiers.Length; i++)
                {
                    if (level >= playerTiers[i].requiredLevelToAchieve)
                    {
                        if (_currentTier != null && _currentTier.tier < playerTiers[i].tier)
                        {
                            _currentTier = playerTiers[i];
                        }
                        else if (_currentTier == null)
                        {
                            _currentTier = playerTiers[i];
                        }
                    }                    
                }
            }

            return _currentTier;
        }

        set => _currentTier = value;
    }

    void Awake()
    {
        // Sorting by required level first makes each nextTier link point to the tier that unlocks
        // next, and the last tier links to itself.
        playerTiers = playerTiers.OrderBy(x => x.requiredLevelToAchieve).ToArray();

        for (int i = 0; i < playerTiers.Length; i++)
        {
            if (playerTiers[i].rewardType == RewardType.CustomFretboard)
            {
                playerTiers[i].rewardManager = fretboardCustomizationManager;
            }

            if (i < playerTiers.Length - 1)
            {
                playerTiers[i].nextTier = playerTiers[i + 1];
            }
            else
            {
                playerTiers[i].nextTier = playerTiers[i];
            }
        }
    }

    private void Start()
    {
        GuitarDiaryManager.Instance().onPlayerLevelChanged += (level) =>
        {
            // Clearing the cache makes the next read of currentTier search again using the new
            // level.
            _currentTier = null;
        };
    }

    private void Update()
    {
        if (playing && !nextSongDisabled)
        {
            currentSongPlayTime += Time.deltaTime;
        }
    }

    private double GetExpRequiredToLevel(int curLevel)
    {
        // Level 0 needs 1000, and level 1 needs about 1000 × 2^1.05 ≈ 2071, so the requirement
        // grows slightly faster than linearly.
        return 1000 * Mathf.Pow(curLevel + 1, 1.05f);
    }

    private double PlayTimeToExp(float playTimeInSeconds)
    {
        // Gives 500 points per minute, rounded down: 90 s gives 750.
        return Mathf.Floor(((playTimeInSeconds / 60f) * 500));
    }

    private void RewardXpPointsForPlaytimeInSeconds(float timeInSeconds, float xpFactor)
    {
        var diary = GuitarDiaryManager.Instance();
        var advancement = GetCurrentLevelAdvancement();
        advancement.newExp = advancement.currentExp + PlayTimeToExp(timeInSeconds) * xpFactor;
        diary.SetCurrentLevelExperience(advancement.newExp);

        // Each level's requirement is taken from the experience, which carries over into the next
        // level; the level change clears the cached tier, so each entry holds the tier worked out
        // again.
        var levelsAchieved = new List<LevelAdvancement>();
        var exp = advancement.newExp;
        while (exp >= GetExpRequiredToLevel(diary.GetPlayerLevel()))
        {
            exp -= GetExpRequiredToLevel(diary.GetPlayerLevel());
            diary.AdvancePlayerLevelByOne(exp);
            levelsAchieved.Add(GetCurrentLevelAdvancement());
        }

        onExperienceRewarded.Invoke(advancement);

        if (levelsAchieved.Count > 0)
        {
            onLevelAchieved.Invoke(levelsAchieved);
            ReportToAnalytics(diary.GetPlayerLevel(), currentTier.tierTitle);
        }
    }

    public LevelAdvancement GetCurrentLevelAdvancement()
    {
        var advancement = new LevelAdvancement();

        advancement.currentExp = GuitarDiaryManager.Instance().GetCurrentLevelExperience();
        advancement.newExp = advancement.currentExp;
        advancement.level = GuitarDiaryManager.Instance().GetPlayerLevel();
        advancement.requiredToLevelExp = GetExpRequiredToLevel(advancement.level);
        advancement.playerTier = currentTier;
        
        return advancement;
    }

    /// <summary>
    /// Looks up by tier number, not array index, and returns the first match or null.
    /// </summary>
    public PlayerLevelTier GetTier(int tier)
    {
        for (int i = 0; i < playerTiers.Length; i++)
        {
            if (playerTiers[i].tier == tier)
            {
                return playerTiers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Stops Update from counting until the next RewardXpPointsForPlaytime clears the flag.
    /// </summary>
    public void DisableXPForNextSong()
    {
        nextSongDisabled = true;
    }

    public void StartedNewSong()
    {
        // Counting stays off until PlayingResumed is called.
        currentSongPlayTime = 0; 
        playing = false;
    }

    public void PlayingResumed()
    {
        playing = true;
    }
    
    public void PlayingPaused()
    {
        playing = false;
    }

    public void RewardXpPointsForPlaytime()
    {
        if (playing)
        {
            playing = false;
        }

        // The disable flag covers one song only, so it is cleared whether or not a reward follows.
        nextSongDisabled = false;

        // Songs played for under 8 s earn nothing, and their time is discarded.
        if (currentSongPlayTime < 8f)
        {
            currentSongPlayTime = 0;
            return;
        }
        
        // Falls back to the easy factor when the chord level matches none of the cases below.
        var chordQuality = easyChordXPFactor;
        var level = GuitarDiaryManager.Instance().GetCurrentChordLevel();
        switch (level)
        {
            case ChordLevel.Easy:
                chordQuality = easyChordXPFactor;
                break;
            case ChordLevel.Medium:
                chordQuality = mediumChordXPFactor;
                break;
            case ChordLevel.Hard:
                chordQuality = hardChordXPFactor;
                break;
            case ChordLevel.Advanced:
                chordQuality = advancedChordXPFactor;
                break;
        }
 
        RewardXpPointsForPlaytimeInSeconds(currentSongPlayTime, chordQuality);
        GuitarDiaryManager.Instance().SongWasJustPlayed(CurrentSong.song, currentSongPlayTime);
        GuitarDiaryManager.Instance().SkillEventTriggered(SkillEvent.None, CurrentSong.song);
        currentSongPlayTime = 0;
    }

    private void ReportToAnalytics(int levelAchieved, string tierAchieved)
    {
        MellevelAnalytics.Instance().MixpanelLogEvent("Level achieved", new Dictionary<string, object>
        {
            { "level", levelAchieved },
            { "tier", tierAchieved }
        });
        MellevelAnalytics.Instance().FlurryLogEvent("Level achieved", new string[] { "level:" + levelAchieved, "tier:" + tierAchieved });
    }
}
