/*
 * Serializable progress record for one skill, read from JSON by CreateFromJson and matched to its
 * skill through skillId.
 */
using System;
using UnityEngine;

[Serializable]
public class SkillProgress
{
    public string id;
    public int skillId;
    public int progression;
    public Boolean completed;
    public double updatedAtTimestamp;
    public string fCUserDataId;

    public SkillProgress(){}

    public static SkillProgress CreateFromJson(string json)
    {
        return JsonUtility.FromJson<SkillProgress>(json);
    }
}
