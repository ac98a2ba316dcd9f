/*
 * Shows badge notifications for achieved skills. SkillAchieved builds a hidden instance of the
 * badge prefab and queues it. Each frame, Update moves queued badges into a fixed array of
 * on-screen slots, newest in slot 0, and steps every shown badge through its appear, stay and
 * disappear cycle. A new badge enters only when the last slot is free and the badge in slot 0 has
 * finished appearing. Pushing it in shifts older badges down one slot and gives each a larger
 * downward offset, which they slide to while staying.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BadgeViewer : MonoBehaviour {

    /// <summary>
    /// Tracks one badge object through the steps listed below, driven by UpdateState once per
    /// frame; at step 4 the object has been destroyed and the owner clears its slot.
    /// </summary>
    public class NotificationItem
    {
        //Initial Values;
        private GameObject NotificationObject;
        private Animator NotificationAnimator;
        private BadgeAnimationBehaviour AnimBehaviour;
        private float TimeExisted;
        private float MaxTime;

        /// <summary>
        /// How far below its starting height the badge should rest; set by the owner when the badge
        /// moves to a lower slot.
        /// </summary>
        private float TargetPositionOffset;
        private float OriginalYPosition;
        //0 = Just Started
        //1 = Appearing
        //2 = Here and staying
        //3 = Disappearing
        //4 = Gone and stackable
        private int Step;

        /// <summary>
        /// Deactivates the object so it stays hidden until its first UpdateState, and records its
        /// current height as the base for offsets.
        /// </summary>
        public NotificationItem(GameObject item, float maximumTime)
        {
            NotificationObject = item;
            TimeExisted = 0.0f;
            Step = 0;
            MaxTime = maximumTime;
            NotificationAnimator = item.GetComponent<Animator>();
            AnimBehaviour = NotificationAnimator.GetBehaviour<BadgeAnimationBehaviour>();
            NotificationObject.SetActive(false);
            OriginalYPosition = NotificationObject.transform.position.y;
            TargetPositionOffset = 0.0f;
        }

        private void IncreaseStep() { Step++; }
        public bool ReadyForRemoval() { return Step == 4; }
        public int GetStep() { return Step; }
        public void SetNewTargetOffset(float newOffset) { TargetPositionOffset = newOffset; }

        /// <summary>
        /// Advances the step through sequential checks, so one call can move more than one step,
        /// for example from 0 to 1 and, if the entrance is already reported finished, on to 2. The
        /// stay timer counts only during step 2, so MaxTime is measured from the end of the
        /// entrance. The loop over every BadgeAnimationBehaviour lets any one of them report the
        /// end of an animation.
        /// </summary>
        public void UpdateState()
        {
            if (Step == 0)
            {
                StartEntranceAnimation();
            }
            if (Step == 1)
            {
                if (AnimBehaviour.IsAnimationFinished("AnimationIn"))
                {
                    IncreaseStep();
                }
            }
            if (Step == 2)
            {
                TimeExisted += Time.deltaTime;
                if (TimeExisted >= MaxTime)
                {
                    StartExitAnimation();
                    IncreaseStep();
                }
            }

            var allAnimators = NotificationAnimator.GetBehaviours<BadgeAnimationBehaviour>();
            for (int i = 0; i < allAnimators.Length; i++)
            {
                if (Step == 3 && allAnimators[i].IsAnimationFinished("AnimationOut"))
                {
                    IncreaseStep();
                    GameObject.Destroy(NotificationObject);
                }
                else if (Step == 1 && allAnimators[i].IsAnimationFinished("AnimationIn"))
                {
                    IncreaseStep();
                }
            }

            var tempPosition = NotificationObject.transform.position;
            
            // While staying, the badge slides down at 200 units a second until it is within 0.1 of
            // its target, then snaps to it. For example, a start of 500 and an offset of 20 give a
            // target of 480, which takes about 0.1 s of frames before the final snap.
            if(Step == 2 && tempPosition.y - (OriginalYPosition - TargetPositionOffset) > 0.1f)
            {
                NotificationObject.transform.position = NotificationObject.transform.position + (Vector3.down * Time.deltaTime * 200.0f);
            }
            else if(Step == 2)
            {
                var newPosition = NotificationObject.transform.position;
                newPosition.y = OriginalYPosition - TargetPositionOffset;
                NotificationObject.transform.position = newPosition;
            }
        }

        void StartEntranceAnimation()
        {
            NotificationObject.SetActive(true);
            NotificationAnimator.Play("BadgeNotification");
            IncreaseStep();
        }

        void StartExitAnimation()
        {
            NotificationAnimator.Play("BadgeNotificationOut");
        }
    }

    [SerializeField]
    private GameObject m_badgePrefab;
    [SerializeField]
    private float m_maxShowTime;

    [SerializeField]
    private int m_maxItemsShown;

    /// <summary>
    /// Multiplied by Screen.height and the slot index, so slot i rests i * Screen.height *
    /// m_stackSpacing below its start; for example, 2 * 1080 * 0.05 = 108 units at slot 2.
    /// </summary>
    [SerializeField]
    private float m_stackSpacing = 10.0f;

    private GuitarDiaryManager m_gManager;

    /// <summary>
    /// Badges waiting for a free slot, in the order they were achieved.
    /// </summary>
    private Queue<NotificationItem> m_awardNotificationList;
    /// <summary>
    /// On-screen slots with index 0 the newest and null meaning free; the length is
    /// m_maxItemsShown, fixed at Start.
    /// </summary>
    private NotificationItem[] m_notificationStack;


	// Use this for initialization
	void Start ()
    {
        m_gManager = GuitarDiaryManager.Instance();
        m_awardNotificationList = new Queue<NotificationItem>();
        m_notificationStack = new NotificationItem[m_maxItemsShown];

    }

    /// <summary>
    /// Fills the prefab's Text children named BadgeName and BadgeDescription, sets the badge
    /// sprite, parents the object under this viewer and queues it. The notification appears later
    /// through Update, not here.
    /// </summary>
    public void SkillAchieved(Skill skillAchieved)
    {
        //Fill Prefab
        GameObject item = GameObject.Instantiate(m_badgePrefab);
        var allText = item.GetComponentsInChildren<Text>();
        for (int i = 0; i < allText.Length; i++)
        {
            switch (allText[i].name)
            {
                case "BadgeName":
                    allText[i].text = skillAchieved.skillName;
                    break;
                case "BadgeDescription":
                    allText[i].text = skillAchieved.skillDescription;
                    break;
                default:
                    break;
            }
        }

        var badgeSprite = skillAchieved.GetSkillBadge();
        if (badgeSprite != null)
        {
	        var dynamicTag = item.GetComponentInChildren<DynamicTag>();
	        // Only the first DynamicTag found is checked for the SkillImage tag.
	        if (dynamicTag.Tag() == "SkillImage")
	        {
		        var image = dynamicTag.GetComponent<Image>();
		        image.sprite = badgeSprite;
		        var badgeBounds = badgeSprite.bounds;
		        // Sprites more than 5% wider than tall get a wider, shorter box moved 9 down. For
		        // example, bounds of 2 by 1 give a ratio of 2 and are resized, while a square
		        // sprite keeps the prefab size.
		        if (badgeBounds.size.x / badgeBounds.size.y > 1.05f)
		        {
		            image.rectTransform.sizeDelta = new Vector2(95f, 75f);
		            image.rectTransform.anchoredPosition = new Vector2(image.rectTransform.anchoredPosition.x, image.rectTransform.anchoredPosition.y - 9f);
		        }
            }
        }

        item.name = skillAchieved.skillName;
        //Fill Prefab
        item.transform.SetParent(transform, false);
        m_awardNotificationList.Enqueue(new NotificationItem(item, m_maxShowTime));
    }
	
	// Update is called once per frame
	void Update ()
    {
	    if(CheckRoom())
        {
            if (m_awardNotificationList.Count > 0)
            {
                
                // Staggers entrances: a new badge waits until the newest shown badge has finished
                // appearing.
                if(m_notificationStack[0] == null || m_notificationStack[0].GetStep() >= 2)
                {
                    PushToNotificationQueue(m_awardNotificationList.Dequeue());
                }
            }

        }

        // Finished badges are cleared where they are, so free slots can sit between shown ones
        // until the next push shifts them.
        for (int i = 0; m_notificationStack != null && i < m_notificationStack.Length; i++)
        {
            if (m_notificationStack[i] != null)
            {
                m_notificationStack[i].UpdateState();
                if (m_notificationStack[i].ReadyForRemoval())
                {
                    m_notificationStack[i] = null;
                }
            }
        }

    }

    //Return True if the queue has room
    bool CheckRoom()
    {
        // Room means the last slot is free, so the next shift loses no badge.
        return m_notificationStack != null && m_notificationStack[m_notificationStack.Length - 1] == null;
    }

    /// <summary>
    /// Shifts every slot one place toward the end, overwriting the free last slot, and gives each
    /// moved badge the offset of its new index; the new badge takes slot 0 with offset zero.
    /// </summary>
    void PushToNotificationQueue(NotificationItem item)
    {
        //If there is room push the item up and add the last item
        //This wont require that those items be removed it is simply meant to make sure that we don't overuse space
        for (int i = m_notificationStack.Length - 1; i > 0 ; i--)
        {
            m_notificationStack[i] = m_notificationStack[i - 1];
            if (m_notificationStack[i] != null)
            {
                m_notificationStack[i].SetNewTargetOffset(i * (Screen.height * m_stackSpacing));                
            }
        }
        m_notificationStack[0] = item;
    }
}
