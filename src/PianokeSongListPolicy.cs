/*
 * Extends the normal policy for a piano mode. Beginner categories parsed from an XML text asset
 * are inserted at a fixed position in the shown list, and the player's saved level decides which
 * basic chords are excluded. The level is applied when the policy begins and again whenever the
 * profile's level property changes. Enter then asks the controller to refresh its chord filters.
 */
using System.Collections.Generic;
using UnityEngine;

public class PianokeSongListPolicy : NormalSongListPolicy {

    /// <summary>
    /// Insert position in the augmented list: when the songbook and playlist are both present, the
    /// beginner categories come right after them.
    /// </summary>
    public const int BeginnerSongsCategoryIndex = 2;

    [SerializeField]
    private TextAsset beginnerSongCatalog;

    private List<SongCategory> specialCategories;

    /// <summary>
    /// Parsed once on first access and then cached; the value stays null when no asset is assigned.
    /// </summary>
    private List<SongCategory> SpecialCategories {
        get {
            if (specialCategories == null && beginnerSongCatalog != null) {
                specialCategories = SongCatalogParser.ParseSongCategoriesXml(
                        beginnerSongCatalog.text);
            }
            return specialCategories;
        }
    }

    protected override List<SongCategory> AugmentCategories(
            IEnumerable<SongCategory> categories, SongListController controller) {
        List<SongCategory> augmented = base.AugmentCategories(categories, controller);
        augmented.InsertRange(BeginnerSongsCategoryIndex, SpecialCategories);
        return augmented;
    }

    public override void Begin(SongListController controller) {
        base.Begin(controller);

        // Reads the saved level with 0 as the fallback value and applies it before the change
        // handler below is attached.
        UpdateLevel((PianokeLevelController.PianokeLevel) PlayerProfile.GetProperty(
                "pianoke_level", 0));

        // A new handler is added on each Begin call.
        PlayerProfile.nameToUpdateEvent["pianoke_level"]
                += (name, value) => {
            var level = (PianokeLevelController.PianokeLevel) value;
            UpdateLevel(level);
        };
    }

    /// <summary>
    /// Searches only the beginner categories and returns the first match, or null when none has the
    /// id.
    /// </summary>
    public Song SongForId(string id) {
        foreach (SongCategory category in SpecialCategories) {
            Song song = category.GetSong(id);
            if (song != null) { return song; }
        }
        return null;
    }

    /// <summary>
    /// Only the key range matters. White-keys levels use EasyChords and all-keys levels use
    /// AllChords, whatever the hand setting. A level outside these cases leaves excludedChords
    /// unchanged.
    /// </summary>
    private void UpdateLevel(PianokeLevelController.PianokeLevel level) {
        switch (level) {
            case PianokeLevelController.PianokeLevel.SingleFingerWhiteKeys: {
                SetIncludedChords(PianokeLevelController.EasyChords);
                break;
            }
            case PianokeLevelController.PianokeLevel.SingleFingerAllKeys: {
                SetIncludedChords(PianokeLevelController.AllChords);
                break;
            }
            case PianokeLevelController.PianokeLevel.RightHandWhiteKeys: {
                SetIncludedChords(PianokeLevelController.EasyChords);
                break;
            }
            case PianokeLevelController.PianokeLevel.RightHandAllKeys: {
                SetIncludedChords(PianokeLevelController.AllChords);
                break;
            }
            case PianokeLevelController.PianokeLevel.BothHandsWhiteKeys: {
                SetIncludedChords(PianokeLevelController.EasyChords);
                break;
            }
            case PianokeLevelController.PianokeLevel.BothHandsAllKeys: {
                SetIncludedChords(PianokeLevelController.AllChords);
                break;
            }
        }
    }

    public override void Enter(SongListController controller) {
        base.Enter(controller);
        controller.UpdateChordFilters();
    }

    /// <summary>
    /// Rewrites excludedChords as the basic chords missing from the given list. For example, basic
    /// chords C, D and Em with C included give D and Em excluded.
    /// </summary>
    private void SetIncludedChords(List<string> chords) {
        excludedChords.Clear();
        foreach (string chord in ChordService.BasicChords) {
            if (!chords.Contains(chord)) {
                excludedChords.Add(chord);
            }
        }
    }
}
