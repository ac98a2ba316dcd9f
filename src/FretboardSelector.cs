/*
 * Lets the player step through the fretboards their level has unlocked and commits the shown one
 * to FretboardCustomizationManager. OnEnable rebuilds the unlocked list from the manager's array
 * and moves to the manager's current tier. The arrows wrap around that list, and OnDisable applies
 * whatever is showing, so closing the screen keeps the last choice. With useImmeaditelyWhenChanged
 * set, every step is applied at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class FretboardSelector : MonoBehaviour
{

    public Image fretboardPreviewImage;
    public Image fretboardTierImage;

    public FretboardCustomizationManager fretboardCustomizationManager;
    public PlayerLevelManager playerLevelManager;

    public bool useImmeaditelyWhenChanged;
    public bool unlockAll = false;

    CustomFretboard currentlySelected;
    /// <summary>
    /// Index into unlockedFretboards of the entry currently shown, kept in step with
    /// currentlySelected.
    /// </summary>
    int selectedOnList;

    List<CustomFretboard> unlockedFretboards = new List<CustomFretboard>();

    private void OnEnable()
    {
        UpdateSelectableFretboards();
        UpdateFretboardSelectorForTier(fretboardCustomizationManager.currentlySelectedFretboardTier);
    }

    private void OnDisable()
    {
        UseCurrentlySelectedFretboard();
    }

    void UpdateFretboardSelectorForTier(int selection)
    {
        bool found = false;
        for (int i = 0; i < unlockedFretboards.Count; i++)
        {
            if (unlockedFretboards[i].playerTierToUnlock == selection)
            {
                UpdateFretboardSelectorWithFretboard(unlockedFretboards[i]);
                selectedOnList = i;
                found = true;
                break;
            }
        }

        if (!found) //Shouldn't ever really occur, but just in case to make sure we are on something
        {
            UpdateFretboardSelectorWithFretboard(unlockedFretboards[0]);
            selectedOnList = 0;
        }
    }

    /// <summary>
    /// Updates the preview and remembers the fretboard for the later commit. It also shows the
    /// title sprite of the unlocking tier, but only when a tier image is assigned and a matching
    /// tier exists.
    /// </summary>
    void UpdateFretboardSelectorWithFretboard(CustomFretboard customFretboard)
    {
        fretboardPreviewImage.sprite = customFretboard.fretboardPreviewImage;
        currentlySelected = customFretboard;

        if (useImmeaditelyWhenChanged)
        {
            UseCurrentlySelectedFretboard();
        }

        if (fretboardTierImage != null)
        {
            PlayerLevelManager.PlayerLevelTier tier = playerLevelManager.GetTier(customFretboard.playerTierToUnlock);

            if (tier != null)
            {
                fretboardTierImage.sprite = tier.tierTitleSprite;
                fretboardTierImage.SetNativeSize();
            }
        }
    }

    public void NextFretboardSelected()
    {
        selectedOnList++;

        // Wraps past the end: with three unlocked entries, index 2 moves on to 0.
        if (selectedOnList >= unlockedFretboards.Count)
        {
            selectedOnList = 0;
        }

        UpdateFretboardSelectorWithFretboard(unlockedFretboards[selectedOnList]);
    }

    public void PreviousFretboardSelected()
    {
        selectedOnList--;

        // With three entries, stepping back from 0 lands on 2.
        if (selectedOnList < 0)
        {
            selectedOnList = unlockedFretboards.Count - 1;
        }

        UpdateFretboardSelectorWithFretboard(unlockedFretboards[selectedOnList]);
    }

    public void UpdateSelectableFretboards()
    {
        // Without a level manager the player counts as tier 5. Example: at tier 2, fretboards
        // unlocking at 0, 1 and 3 give a list of the first two, in array order; unlockAll keeps
        // all three.
        int currentPlayerTier = playerLevelManager != null ? playerLevelManager.currentTier.tier : 5;

        unlockedFretboards.Clear();
        foreach (CustomFretboard fretboard in fretboardCustomizationManager.fretBoards)
        {
            if (fretboard.playerTierToUnlock <= currentPlayerTier || unlockAll)
            {
                unlockedFretboards.Add(fretboard);
            }
        }
    }

    public void UseCurrentlySelectedFretboard()
    {
        // A fretboard with no preview image is never applied.
        if (currentlySelected.fretboardPreviewImage == null)
        {
            return;
        }

        fretboardCustomizationManager.SelectCustomFretboard(currentlySelected);
    }
}
