/*
 * Builds the skills screen once at start. It creates one UI element per skill from
 * GuitarDiaryManager and places it in the beginner, intermediate or advanced list by the skill's
 * required chord level.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using GuitarDiaryInner;

public class SkillsTab : MonoBehaviour
{
    public GameObject beginnerSkillList;
    public GameObject intermediateSkillList;
    public GameObject advancedSkillList;
    public SkillUIElement skillListUIPrefab;

    // Use this for initialization
    void Start()
    {
        FillSkillLists(GuitarDiaryManager.Instance().GetAllSkills());
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void FillSkillLists(List<Skill> skills)
    {
        foreach(Skill skill in skills)
        {
            SkillUIElement element = Instantiate(skillListUIPrefab);
            // Easy goes to beginner, Medium to intermediate, and any other level to advanced.
            if(skill.requiredChordLevel == ChordLevel.Easy)
            {
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position.
                element.gameObject.transform.SetParent(beginnerSkillList.transform, false);
            }
            else if(skill.requiredChordLevel == ChordLevel.Medium)
            {
                element.gameObject.transform.SetParent(intermediateSkillList.transform, false);
            }
            else
            {
                element.gameObject.transform.SetParent(advancedSkillList.transform, false);
            }
            element.SetSkillForElement(skill);
        }
    }
}
