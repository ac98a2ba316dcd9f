/*
 * On start, switches to the tab whose id matches AppConfig.LaunchOption.Section, looking it up in
 * the sections list set in the inspector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Modules.Config;

public class MainNavigationInitializer : MonoBehaviour
{
    [SerializeField]
    TabSwitcher tabSwitcher;

    [SerializeField]
    List<Section> sections;

    [Serializable]
    public struct Section
    {
        public string id;
        public GameObject section;
    }

    IEnumerator Start()
    {
        tabSwitcher.SwitchToTab(SectionForId(AppConfig.LaunchOption.Section).section);
        yield return null;
    }

    Section SectionForId(string id)
    {
        foreach (var section in sections)
        {
            if (section.id == id)
            {
                return section;
            }
        }

        // An id that is not in sections throws instead of leaving no tab selected.
        throw new Exception($"Section '{id}' is undefined");
    }
}
