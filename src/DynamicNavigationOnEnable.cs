/*
 * Redirects one navigation direction of each listed Selectable to this object's own Selectable
 * while it is enabled, and puts the old targets back on disable. OnEnable snapshots the current
 * neighbours, the SetElements coroutine applies the redirect at end of frame, and OnDisable or
 * ForceUnset restores from the snapshot. For example, with DOWN and elements A and B whose down
 * targets were X and Y, both point down to this object until disable, then back to X and Y.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DynamicNavigationOnEnable : MonoBehaviour {

    public enum Direction
    {
        UP, DOWN, LEFT, RIGHT
    }

    [Tooltip("Direction to modify")]
    public Direction m_directionToModify;
    [Tooltip("List of elements that should be changed")]
    public List<Selectable> m_navigationElements;
    /// <summary>
    /// Set by ForceUnset so that a later OnDisable and a still-pending SetElements leave navigation
    /// alone; OnEnable clears it.
    /// </summary>
    private bool _alreadyUnset;
    public bool overrideReplacement = false;

    /// <summary>
    /// Indexed like m_navigationElements and taken only on the first enable, so later enables
    /// restore to that first snapshot.
    /// </summary>
    Selectable[] _savedDirections;

    void OnEnable()
    {
        if(_savedDirections == null && !overrideReplacement)
        {
            _savedDirections = new Selectable[m_navigationElements.Count];
            for(int i = 0; i < m_navigationElements.Count; i++)
            {
                _savedDirections[i] = GetObjectForDirection(m_navigationElements[i]);
            }
        }

        _alreadyUnset = false;
        StartCoroutine(SetElements());
    }

    IEnumerator SetElements()
    {
        // Waiting until end of frame lets the redirect be skipped if the object was disabled or
        // unset within the same frame.
        yield return new WaitForEndOfFrame();

        if (_alreadyUnset || !isActiveAndEnabled)
            yield break;

        for (int i = 0; i < m_navigationElements.Count; i++)
        {
            SetObjectForDirection(m_navigationElements[i], GetComponent<Selectable>());
        }
    }

    public void ForceUnset()
    {
        if(_savedDirections != null && !overrideReplacement)
        {
            OnDisable();
            _alreadyUnset = true;
        }
    }

    void OnDisable()
    {
        if (_alreadyUnset || overrideReplacement)
            return;

        for(int i = 0; i < m_navigationElements.Count; i++)
        {
            SetObjectForDirection(m_navigationElements[i], _savedDirections[i]);
        }
    }

    void SetObjectForDirection(Selectable source, Selectable target)
    {
        // Navigation is a struct, so the copy is edited and then assigned back for the change to
        // take effect.
        Navigation nav = source.navigation;
        switch(m_directionToModify)
        {
            case Direction.UP:
                nav.selectOnUp = target;
                break;
            case Direction.DOWN:
                nav.selectOnDown = target;
                break;
            case Direction.LEFT:
                nav.selectOnLeft = target;
                break;
            case Direction.RIGHT:
                nav.selectOnRight = target;
                break;
        }
        source.navigation = nav;
    }

    Selectable GetObjectForDirection(Selectable source)
    {
        switch (m_directionToModify)
        {
            case Direction.UP:
                return source.navigation.selectOnUp;
            case Direction.DOWN:
                return source.navigation.selectOnDown;
            case Direction.LEFT:
                return source.navigation.selectOnLeft;
            case Direction.RIGHT:
                return source.navigation.selectOnRight;
        }
        return null;
    }
}
