/*
 * Animator state behaviour that records whether the badge's in or out animation has exited.
 * Entering or leaving a state named BadgeNotification or BadgeNotificationOut sets the current
 * name to AnimationIn or AnimationOut, and other states leave the name unchanged. Entering clears
 * the finished flag and exiting sets it, so IsAnimationFinished is true only for the name of the
 * last state that has exited.
 */
using UnityEngine;

public class BadgeAnimationBehaviour : StateMachineBehaviour
{
    private string m_name;
    private bool m_playbackFinished;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AssignName(stateInfo);
        m_playbackFinished = false;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AssignName(stateInfo);
        m_playbackFinished = true;
    }

    public void AssignName(AnimatorStateInfo stateInfo)
    {
        if(stateInfo.IsName("BadgeNotificationOut"))
        {
            m_name = "AnimationOut";
        }
        else if (stateInfo.IsName("BadgeNotification"))
        {
            m_name = "AnimationIn";
        }
    }

    public bool IsAnimationFinished(string name)
    {
        if(name == m_name)
        {
            return m_playbackFinished;
        }
        return false;
    }

    public string GetName()
    {
        return m_name;
    }
}
