/*
 * Forwards a skill event to GuitarDiaryManager, either the one set in the inspector or one passed
 * in.
 */
using UnityEngine;

public class ReportSkillEventHelper : MonoBehaviour
{
    public SkillEvent skillEvent;

    public void ReportEventAttached()
    {
        GuitarDiaryManager.Instance().SkillEventTriggered(skillEvent);
    }

    public void ReportEvent(SkillEvent skEvent)
    {
        GuitarDiaryManager.Instance().SkillEventTriggered(skEvent);
    }
}
