/*
 * Holds a global testing flag whose setter notifies static subscribers, while each instance turns
 * off its listed objects and destroys its own GameObject in Awake, so no instance stays in the
 * scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TestingAction : MonoBehaviour
{

    public List<GameObject> enableWhenTesting;

    public static Action<bool> onEnabledChanged;
    private static bool testingEnabled = false;

    public static bool TestingEnabled
    {
        get
        {
            return testingEnabled;
        }
        set
        {
            // The flag is stored before onEnabledChanged runs, so listeners that read
            // TestingEnabled see the new value; with no subscribers the delegate is null and is
            // skipped.
            testingEnabled = value;
            if (onEnabledChanged != null)
            {
                onEnabledChanged(value);
            }
        }
    }

    public void SetTestingEnabled(bool enabled)
    {
    }

    public void OnAction()
    {
    }

	public Action<TestingAction> OnTestingAction { get; set; }
    public object Payload { get; set; }

    void Awake()
    {
        // Null entries in the list are skipped.
        foreach (var enable in enableWhenTesting)
        {
            if (enable != null) enable.SetActive(false);
        }
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    private void OnEnabledChanged(bool enabled)
    {

    }
}
