/*
 * Holds one skill's definition, filled from JSON, with its progress record and badge sprite.
 * Progress is stored by SetSkillProgress or taken from server data in SyncSkillProgress, then
 * advanced by ReportProgress in increment-sized steps until it reaches maxValue and is flagged
 * completed. Completed, NormalizedCompletion and GetSkillProgress all read that same record.
 */
using System;
using UnityEngine;
using LitJson;

public class Skill
{
    public int skillId;

    public bool requiresSpecificChordLevel = false;
    public ChordLevel requiredChordLevel;

    public SkillEvent relatedEvent;
    public SongSkillParameter relatedSongParameter;
    public string songParameterValue;

    public string skillName;
    public string skillDescription;

    public int increment;
    public int minValue;
    public int maxValue;

    SkillProgress skillProgression;
    Sprite skillBadge;

    public Skill()
    {

    }

    /* Call this function only for sessions where score was saved to stats */
    public bool ReportProgress()
    {
        // Example: with increment 2 and maxValue 10, progression 8 becomes 10, completed is set,
        // and the timestamp is updated before the method returns.
        if(!skillProgression.completed && skillProgression.progression < maxValue)
        {
            skillProgression.progression += increment;
            if(skillProgression.progression >= maxValue)
            {
                skillProgression.completed = true;
                skillProgression.updatedAtTimestamp = TimeUtils.DateTimeToUnixTimeStamp(DateTime.UtcNow);
                return true;
            }
            skillProgression.updatedAtTimestamp = TimeUtils.DateTimeToUnixTimeStamp(DateTime.UtcNow);
            return true;
        }
        return false;
    }

    /*
     * Return 1 if local progress is more up to date
	 * Return 0 if incoming progress is more up to date 
	 * Return -1 if progress is identical
     */
	public int SyncSkillProgress(SkillProgress progress)
    {
        if (string.IsNullOrEmpty(skillProgression.id))
        {
            skillProgression.id = progress.id;
        }
		int result = 1;
        if (progress.progression > skillProgression.progression)
        {
            // The whole incoming record replaces the local one, so its completed flag and
            // timestamp come with it.
            skillProgression = progress;
            result = 0; // replaced stale skill progress
        }
		else if(progress.progression == skillProgression.progression){
			result = -1;
		}
        return result;
    }

    public bool Completed()
    {
        return skillProgression.completed;
    }

    public float NormalizedCompletion()
    {
        // Float division: with maxValue 10, progression 5 gives 0.5, and an overshoot to 12 gives
        // 1.2.
        return ((float)skillProgression.progression) / maxValue;
    }

    public SkillProgress GetSkillProgress()
    {
        return skillProgression;
    }

    public void SetSkillProgress(SkillProgress progress)
    {
        progress.skillId = skillId;
        skillProgression = progress;
    }

    public Sprite GetSkillBadge()
    {
        return skillBadge;
    }

    public void SetSkillBadge(Sprite sprite)
    {
        skillBadge = sprite;
    }

    public static Skill CreateFromJson(string json)
    {
        // JsonUtility fills only the public fields here, so progress and badge must be set through
        // their setters afterwards.
        return JsonUtility.FromJson<Skill>(json);
    }
};
