/*
 * Lists the lesson manager's profile log entries for one exercise kind. With state false it keeps
 * Advanced1MinuteChanges entries, and with state true it keeps AdvancedBeatExercise entries. The
 * list is rebuilt on enable and on each switch. Tapping an entry's name splits it into chords,
 * loads them into that exercise's chord rolls and navigates there.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using Peldevio;
using Melnovel;
using Peldevio.Activity;
/// <summary>
/// One logged entry; only name, tries and score are shown in a row.
/// </summary>
public class ProfileLog
{
    public string name;
    public int tries;
    public int score;
    public string timeStamp;
}
public class ProfileLogListController : MonoBehaviour
{
    public GameObject listElement;
    public GameObject listParent;
    public bool state;
    public ChordRollController oneMin;
    public ChordRollController beatEx;
    public List<ProfileLog> logs;
    public TabNavigationController topNavi;
    public TabNavigationController botNavi;

    public NaviButton oneMinButton;
    public NaviButton beatButton;

    void OnEnable()
    {
        RefreshList();
    }
    public void RefreshList()
    {
        logs = MelnovelLessonManager.Instance().profileLog;
        foreach (Transform child in listParent.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        int elements = 0;
        foreach (ProfileLog log in logs)
        {
            // An exact runtime type match, so subclasses of either type are not listed.
            if (log.GetType() == (state ? typeof(AdvancedBeatExercise) : typeof(Advanced1MinuteChanges)))
            {
                elements++;
                GameObject element = Instantiate(listElement, listParent.transform);
                // The click listener sits on the name text three levels down, which GoToExcercise
                // relies on to read the chord names.
                element.transform.GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<EventTrigger>().AddListener(EventTriggerType.PointerClick, GoToExcercise);
                // Each new row is moved to the top, so the last log entry appears first.
                element.transform.SetAsFirstSibling();
                foreach (Transform child in element.transform.GetChild(0).transform)
                {
                    Text txt = child.GetComponentInChildren<Text>();
                    if (child.gameObject.name == "Name")
                    {
                        // Underscores are shown as hyphens, the separator that GoToExcercise
                        // splits on.
                        txt.text = log.name.Replace("_","-");
                    }
                    else if (child.gameObject.name == "Score")
                    {
                        txt.text = "" + log.score;
                    }
                    else if (child.gameObject.name == "Tries")
                    {
                        txt.text = "" + log.tries;
                    }
                }
            }
        }
        // Content height is 60 per row, e.g. 5 rows give 300.
        listParent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, elements * 60);
        // A value of 1 scrolls to the top, where the last added row is.
        gameObject.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
    }
    public void GoToExcercise(PointerEventData eventData)
    {
        string[] names = eventData.pointerCurrentRaycast.gameObject.GetComponent<Text>().text.Split('-');
        if (!state)
        {
            // The first two parts are required; a third part, if present, is the third chord.
            oneMin.SetAllRollPositions(names[0],names[1], names.Length > 2 ? names[2] : string.Empty);
            botNavi.SwitchToTab(3);
            topNavi.SwitchToTab(1);
            oneMinButton.onClick.Invoke();
        }
        else
        {
            beatEx.SetAllRollPositions(names[0], names[1], names.Length > 2 ? names[2] : string.Empty);
            botNavi.SwitchToTab(3);
            topNavi.SwitchToTab(2);
            beatButton.onClick.Invoke();
        }
    }
    public void SetOneMinute()
    {
        state = false;
        RefreshList();
    }
    public void SetBeat()
    {
        state = true;
        RefreshList();
    }
}
