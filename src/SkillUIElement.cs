/*
 * Shows one skill as a badge that fills from the bottom with the skill's completion, plus its name
 * and description. SetSkillForElement binds and draws a skill, and UpdateSkillForElement redraws
 * only when given the same skill id.
 */
using UnityEngine;
using UnityEngine.UI;
using GuitarDiaryInner;

public class SkillUIElement : MonoBehaviour
{
    public Image skillImage;
    public Text nameText;
    public Text descriptionText;

    public Image glow;
    public Image inactiveSkillImage;
    public Image inactiveBaseImage;

    public Image baseImage;

    Skill skill;

    private float fillFactor;

    private bool ribbonSkill;

	// Use this for initialization
	void Start () {
	}

    public void SetSkillForElement(Skill sk)
    {
        // Records whether a skill was bound before, so the ribbon's downward shift is applied only
        // on the first bind and repeated updates don't move it further.
        bool hasSkill = false;
        if(skill != null) {
            hasSkill = true;
        }
        skill = sk;
        descriptionText.text = this.skill.skillDescription;
        nameText.text = this.skill.skillName;
        skillImage.sprite = skill.GetSkillBadge();
        inactiveSkillImage.sprite = skill.GetSkillBadge();
        Vector3 spriteRectSize = skillImage.sprite.bounds.size;

        // Case for ribbon in the download days skill - adjust size and position
        if(spriteRectSize.x / spriteRectSize.y > 1.05f) {
            // Badges wider than 1.05 times their height are treated as ribbons and resized.
            skillImage.rectTransform.sizeDelta = new Vector2(140, 120);
            inactiveSkillImage.rectTransform.sizeDelta = new Vector2(140, 120);
            if(!hasSkill) {
                skillImage.rectTransform.anchoredPosition = new Vector2(skillImage.rectTransform.anchoredPosition.x, skillImage.rectTransform.anchoredPosition.y - 10);
            }
            inactiveSkillImage.rectTransform.anchoredPosition = skillImage.rectTransform.anchoredPosition;
            ribbonSkill = true;
        }

        // Fraction of the base height lying below the badge. A base 200 high with a badge 120 high
        // gives (80 / 2) / 200 = 0.2.
        fillFactor = (((baseImage.rectTransform.sizeDelta.y - skillImage.rectTransform.sizeDelta.y) / 2) / baseImage.rectTransform.sizeDelta.y);

        if(skill.Completed())
        {
            glow.gameObject.SetActive(true);
            skillImage.fillAmount = 1f;
            baseImage.fillAmount = 1f;
        }
        else
        {
            float maxProgress = 0.5f;
            if(ribbonSkill)
            {
                // Maps completion in the range fillFactor to 0.5 onto badge fill 0 to 0.5. With
                // fillFactor 0.2, completion 0.35 gives (0.5 / 0.3) * 0.15 = 0.25. Ribbons add 20
                // / base height on top.
                skillImage.fillAmount = ((maxProgress/(maxProgress - fillFactor)) * (skill.NormalizedCompletion() - fillFactor)) + (20 / baseImage.rectTransform.sizeDelta.y);
            }
            else
            {
                skillImage.fillAmount = (maxProgress/(maxProgress - fillFactor)) * (skill.NormalizedCompletion() - fillFactor);
            }
            baseImage.fillAmount = skill.NormalizedCompletion();
        }
    }

    public void UpdateSkillForElement(Skill sk)
    {
        // Needs a skill already bound, since it reads skill.skillId.
        if(sk.skillId != skill.skillId) 
        {
            return;
        }
        SetSkillForElement(sk);
    }
}
