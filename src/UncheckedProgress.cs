/*
 * Shows or hides an image and a count text for the number of unchecked skill progresses. It reads
 * that number from GuitarDiaryManager after a 0.3 second delay.
 */
using System.Collections;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class UncheckedProgress : MonoBehaviour {

    [SerializeField]
    private Text m_uncheckedSkillProgressText;

    /// <summary>
    /// Unity runs OnEnable before Start, so this hides the badge first and the delayed check then
    /// shows it if needed.
    /// </summary>
    public void Start()
    {
        gameObject.GetComponent<Image>().enabled = false;
        m_uncheckedSkillProgressText.enabled = false;
    }

    void OnEnable()
    {
        StartCoroutine(CheckState());
    }

    private void CheckState(Skill newSkill)
    {
        // StartCoroutine fails on an inactive object, so the check is skipped while the badge is
        // hidden in the hierarchy.
        if(gameObject.activeInHierarchy) 
        {
            StartCoroutine(CheckState());
        }
    }

    private IEnumerator CheckState()
    {
        yield return new WaitForSeconds(0.3f);
        var gManager = GuitarDiaryManager.Instance();
        bool uncheckedSkills = gManager.GetUncheckedSkillProgress() > 0;
        gameObject.GetComponent<Image>().enabled = uncheckedSkills;
        m_uncheckedSkillProgressText.enabled = uncheckedSkills;
        if(uncheckedSkills) 
        {
            m_uncheckedSkillProgressText.text = gManager.GetUncheckedSkillProgress().ToString();
        } 
    }

    public void ResetButton()
    {
        StartCoroutine(CheckState());
    }
}
