/*
 * Feeds two scrolling lists on the tutorials page: one shows the visible tutorial categories, the
 * other the lessons of a single category. Both read static tables, so category visibility and
 * lesson data are shared by every instance. A category's position in indexToCategoryName is also
 * its index into lessons, so the two tables must keep the same order. Each row's title is looked
 * up as a Generated_ localization term, which is added to the first localization source when it is
 * missing.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

//clones of list collections that don't override the recyclePrefabImpl method, to only use a single playlist object
class TutorialsCategoryListCollection : ListCollection
{
    /// <summary>
    /// Indices into indexToCategoryName for the rows shown, in row order; starting as {1, 2} hides
    /// INTRO until SetCategoryVisible adds index 0. Being static, changes persist across instances.
    /// </summary>
    static public int[] indexToCategoryIndex = { 1, 2 };

    static public string[] indexToCategoryName =
    {
        "INTRO",
        "CHORDS",
        "STRUMMING"
    };


    public TutorialsCategoryListCollection() { }

    /// <summary>
    /// Works on a copy and writes it back: showing adds the index only if absent and re-sorts, so
    /// rows keep name-table order, e.g. {1, 2} plus INTRO gives {0, 1, 2}; hiding removes it only
    /// if present. Repeated calls change nothing, and no scroll list is rebuilt here.
    /// </summary>
    public void SetCategoryVisible(string category, bool visible)
    {
        int categotryIndex = IndexOfCategory(category);
        List<int> categoryIndexArray = new List<int>(indexToCategoryIndex);

        if (visible && !categoryIndexArray.Contains(categotryIndex))
        {
            categoryIndexArray.Add(categotryIndex);
            categoryIndexArray.Sort();
        }
        else if (!visible && categoryIndexArray.Contains(categotryIndex))
        {
            categoryIndexArray.Remove(categotryIndex);
        }

        indexToCategoryIndex = categoryIndexArray.ToArray();
    }

    /// <summary>
    /// Linear case-insensitive search that returns the matching position, or the number of names
    /// (3) when no name matches.
    /// </summary>
    private int IndexOfCategory(string category)
    {
        int i = 0;
        foreach (string s in indexToCategoryName)
        {
            if (s.Equals(category, System.StringComparison.OrdinalIgnoreCase))
            {
                break;
            }
            i++;
        }
        return i;
    }

    /// <summary>
    /// Counts visible categories, not all names, so hidden categories produce no rows.
    /// </summary>
    public override int GetNumberOfAllItems()
    {
        return indexToCategoryIndex.Length;
    }

    protected override void SetupElement(ListElement element, int position)
    {
        // Maps row to category through the visible list: with {1, 2}, row 0 reads
        // indexToCategoryIndex[0] = 1 and shows CHORDS.
        element.title.text = indexToCategoryName[indexToCategoryIndex[position]];
        element.description.text = "";
        element.IsAddable = false;

        // letting the localization system handle this so it can override the text
		// if the app's language is set to something other than English
        Localize localizeText = element.title.gameObject.GetComponent<Localize>();

        // new localization terms for the tutorial Categories
        string langCatKey = ("Generated_" + element.title.text);
        // The English title set above stays when the title has no Localize component or no
        // matching term yet.
        if (localizeText != null)
        {
            // Only the Default category of the first source is checked; the key is built from the
            // current title, e.g. Generated_CHORDS.
            if (I2.Loc.LocalizationManager.Sources[0].GetTermsList("Default").Contains(langCatKey))
            {
                Debug.LogWarning("Found generated song category term: " + element.title.text + ", in the source");
                localizeText.SetTerm(langCatKey);
            }
            else
            {
                // A missing term is only added to the source, not set on this row, so this setup
                // keeps the English title.
                I2.Loc.LocalizationManager.Sources[0].AddTerm(langCatKey);
                Debug.Log("Adding term");
            }
        }
    }
}


class TutorialsLessonListCollection : ListCollection
{
    /// <summary>
    /// One lesson row; fields left out of an initializer, such as videoId or description, stay
    /// null.
    /// </summary>
    public struct TutorialLesson
    {
        public string title;
        public string description;
        public string url;
        public string videoId;
        public SkillEvent skill;
    }

    /// <summary>
    /// The outer index is the category index shared with indexToCategoryName (0 intro, 1 chords, 2
    /// strumming), and the inner index is the row position. As a static initializer it runs once
    /// per type, so the chord URLs from ChordMediaManager are computed a single time.
    /// </summary>
    public static List<List<TutorialLesson>> lessons = new List<List<TutorialLesson>>
    {
        // category: 0
        new List<TutorialLesson>
        {
            new TutorialLesson
            {
                title = "Strumming with FourChords",
                url = "https://www.youtube.com/embed/DVdVdVFGuJI?fs=0",
                skill = SkillEvent.WatchedMelnovelIntro,
                description = "Contains screenshots from an older version"
            }
        },

        // Chords
        new List<TutorialLesson>
        {
            new TutorialLesson
            {
                title = "Learn A chord",
                videoId = "how_to_play_A",
                url = ChordMediaManager.TutorialVideoUrlForChord("A"),
                skill = SkillEvent.WatchedMelnovelChordVideo
            },
            new TutorialLesson
            {
                title = "Learn D chord",
                videoId = "how_to_play_D",
                url = ChordMediaManager.TutorialVideoUrlForChord("D"),
                skill = SkillEvent.WatchedMelnovelChordVideo
            },
            new TutorialLesson
            {
                title = "Learn E chord",
                videoId = "learn_e",
                url = ChordMediaManager.TutorialVideoUrlForChord("E"),
                skill = SkillEvent.WatchedMelnovelChordVideo
            },
            new TutorialLesson
            {
                title = "Learn Am chord",
                videoId = "learn_am",
                url = ChordMediaManager.TutorialVideoUrlForChord("Am"),
                skill = SkillEvent.WatchedMelnovelChordVideo
            },
            new TutorialLesson
            {
                title = "Learn Em chord",
                videoId = "learn_em",
                url = ChordMediaManager.TutorialVideoUrlForChord("Em"),
                skill = SkillEvent.WatchedMelnovelChordVideo
            },
            new TutorialLesson
            {
                title = "Learn Dm chord",
                videoId = "learn_dm",
                url = ChordMediaManager.TutorialVideoUrlForChord("Dm"),
                skill = SkillEvent.WatchedMelnovelChordVideo
            },
            new TutorialLesson
            {
                title = "Learn G chord",
                videoId = "learn_G",
                url = ChordMediaManager.TutorialVideoUrlForChord("G"),
                skill = SkillEvent.WatchedMelnovelChordVideo
            },
            new TutorialLesson
            {
                title = "Learn C chord",
                videoId = "learn_C",
                url = ChordMediaManager.TutorialVideoUrlForChord("C"),
                skill = SkillEvent.WatchedMelnovelChordVideo
            },
            new TutorialLesson
            {
                title = "Learn F chord",
                videoId = "learn_f",
                url = ChordMediaManager.TutorialVideoUrlForChord("F"),
                skill = SkillEvent.WatchedMelnovelChordVideo
            },
        },

        // Strumming
        new List<TutorialLesson>
        {
            new TutorialLesson
            {
                title = "Strumming On One",
                videoId = "strum_on_one",
                url = "https://www.youtube.com/embed/wh5JGyBJc9w?fs=0&rel=0",
                skill = SkillEvent.WatchedMelnovelIntro
            },
            new TutorialLesson
            {
                title = "Strumming On The Beats",
                videoId = "strumming_intro",
                url = "https://www.youtube.com/embed/gRsUXqGQbOs?fs=0&rel=0",
                skill = SkillEvent.WatchedMelnovelIntro
            },
            new TutorialLesson
            {
                title = "Strumming Up After 3",
                url = "https://www.youtube.com/embed/UaAhcVhCR3E?fs=0&rel=0",
                skill = SkillEvent.WatchedMelnovelIntro
            },
            new TutorialLesson
            {
                title = "Strumming Up After 2 and 3",
                url = "https://www.youtube.com/embed/sQYuZgayqvw?fs=0&rel=0",
                skill = SkillEvent.WatchedMelnovelIntro
            },
            new TutorialLesson
            {
                title = "Strumming Old Faithful",
                url = "https://www.youtube.com/embed/ADsvrgb91z4?fs=0&rel=0",
                skill = SkillEvent.WatchedMelnovelIntro
            },
            new TutorialLesson
            {
                title = "Moving from 8th to 16th",
                url = "https://www.youtube.com/embed/xkNTYfum2pI?fs=0",
                skill = SkillEvent.WatchedMelnovelIntro
            },
            new TutorialLesson
            {
                title = "Basic 16ths",
                url = "https://www.youtube.com/embed/REZYJaidBcU?fs=0",
                skill = SkillEvent.WatchedMelnovelIntro
            },
            new TutorialLesson
            {
                title = "Intermediate 16ths",
                url = "https://www.youtube.com/embed/N209F37xuEk?fs=0",
                skill = SkillEvent.WatchedMelnovelIntro
            }
        }
    };

    /// <summary>
    /// Index into lessons that selects which inner list the rows come from; it starts on category
    /// 0.
    /// </summary>
    private int category = 0;
    public int Category
    {
        get{ return category; }
        // Setting the category rebuilds the list from position 0 so every row is set up again from
        // the new category's lessons; unlike OnEnable, this does not check that scrollList is
        // assigned.
        set
        {
            category = value;
            scrollList.RebuildListFromPosition(0);
        }
    }

    /// <summary>
    /// Row count is the size of the selected category's lesson list, e.g. 9 for category 1 and 8
    /// for category 2.
    /// </summary>
    public override int GetNumberOfAllItems()
    {
        return lessons[category].Count;
    }

    /// <summary>
    /// Rebuilds from position 0 only when scrollList exists, so rows are set up again from the
    /// current category each time the object is enabled.
    /// </summary>
    public void OnEnable()
    {
        if (scrollList != null)
        {
            scrollList.RebuildListFromPosition(0);
        }
    }

    protected override void SetupElement(ListElement element, int position)
    {
        // Base setup runs first so the fields assigned below override whatever it set.
        base.SetupElement(element, position);
        element.title.text = lessons[category][position].title;
        // letting the localization system handle this so it can override the text
		// if the app's language is set to something other than English
        Localize localizeText = element.title.gameObject.GetComponent<Localize>();

        // new localization terms for the tutorial lessons
        string langCatKey = ("Generated_" + element.title.text);
        if (localizeText != null)
        {
            // Same term handling as the category list: an existing Generated_ term is set on the
            // Localize component, otherwise it is added to the first source without being applied.
            if (I2.Loc.LocalizationManager.Sources[0].GetTermsList("Default").Contains(langCatKey))
            {
                Debug.LogWarning("Found generated On boarding category term: " + element.title.text + ", in the source");
                localizeText.SetTerm(langCatKey);
            }
            else
            {
                I2.Loc.LocalizationManager.Sources[0].AddTerm(langCatKey);
                Debug.Log("Adding term");
            }
        }
        // Lessons without a description pass null here.
        element.description.text = lessons[category][position].description;
        element.IsAddable = false;

        // Lesson rows hide the assessment stars and, when the element has a PlaylistHandler, its
        // buttons too.
        element.assessmentStars.ToggleStars(false);
        PlaylistHandler hand = element.GetComponent<PlaylistHandler>();
        if(hand != null)
            hand.ToggleButtons(false);

    }
}
