/*
 * Connects a category list and a lesson list to collection components it adds at runtime, and
 * sends each picked lesson to a video player or an in-app browser. Start gives both collections
 * their prefab and scroll list, then chains them. Picking a category row sets the lesson
 * collection's Category. Picking a lesson row looks up that category's lesson entry.
 * EnableCategory and DisableCategory change a category's visibility, rebuild the list from its top
 * and invoke selection of row 0 so the lessons follow.
 */
using UnityEngine;
using DG.Tweening;

public class TutorialsController : MonoBehaviour
{
    public DynamicScrollList categoryScrollList;
    public DynamicScrollList lessonScrollList;

    public GameObject categoryPrefab;
    public GameObject lessonPrefab;
    public OpenWebpageOnClick webPageHelper;
    public InAppBrowser inAppBrowser;
    public MelnovelVideoPlayer melnovelVideoPlayer;

    TutorialsCategoryListCollection categoryListCollection;
    TutorialsLessonListCollection lessonListCollection;

    /// <summary>
    /// The rebuild and the row 0 selection run only when the collection already has a scrollList;
    /// the visibility change is made either way.
    /// </summary>
    public void EnableCategory(string category)
    {
        CategoryListCollection.SetCategoryVisible(category, true);
        if (CategoryListCollection.scrollList != null)
        {
            CategoryListCollection.scrollList.RebuildListFromPosition(0);
            CategoryListCollection.OnElementSelectedWithIndex(0);
        }
    }

    public void DisableCategory(string category)
    {
        CategoryListCollection.SetCategoryVisible(category, false);
        if (CategoryListCollection.scrollList != null)
        {
            CategoryListCollection.scrollList.RebuildListFromPosition(0);
            CategoryListCollection.OnElementSelectedWithIndex(0);
        }
    }

    /// <summary>
    /// Adds the component to the category scroll list's GameObject on first access and returns that
    /// same instance on every later access.
    /// </summary>
    TutorialsCategoryListCollection CategoryListCollection
    {
        get
        {
            if (categoryListCollection == null)
            {
                categoryListCollection = categoryScrollList.gameObject.AddComponent<TutorialsCategoryListCollection>();
            }

            return categoryListCollection;
        }
    }

    /// <summary>
    /// Same lazy creation as the category collection, on the lesson scroll list's GameObject.
    /// </summary>
    TutorialsLessonListCollection LessonListCollection
    {
        get
        {
            if (lessonListCollection == null)
            {
                lessonListCollection = lessonScrollList.gameObject.AddComponent<TutorialsLessonListCollection>();
            }

            return lessonListCollection;
        }
    }

    void Start()
    {
        LessonListCollection.elementPrefab = lessonPrefab;
        LessonListCollection.scrollList = lessonScrollList;
        lessonScrollList.SetListCollection(LessonListCollection);

        CategoryListCollection.elementPrefab = categoryPrefab;
        CategoryListCollection.scrollList = categoryScrollList;
        categoryScrollList.SetListCollection(CategoryListCollection);

        categoryScrollList.SelectedPosition = 0;
        // A list row is translated through indexToCategoryIndex before use. The lessons are seeded
        // directly with row 0's category to match SelectedPosition 0.
        CategoryListCollection.OnElementSelectedWithIndex += (int index) => { LessonListCollection.Category = TutorialsCategoryListCollection.indexToCategoryIndex[index]; };
        LessonListCollection.Category = TutorialsCategoryListCollection.indexToCategoryIndex[0];

        LessonListCollection.OnElementSelectedWithIndex += (int index) =>
        {
            string category = TutorialsCategoryListCollection.indexToCategoryName[LessonListCollection.Category];
            string title = TutorialsLessonListCollection.lessons[LessonListCollection.Category][index].title;
            string url = TutorialsLessonListCollection.lessons[LessonListCollection.Category][index].url;
            // A lesson with a null or empty videoId opens its url in the in-app browser; any other
            // lesson plays its videoId.
            if (string.IsNullOrEmpty(TutorialsLessonListCollection.lessons[LessonListCollection.Category][index].videoId))
            {
                inAppBrowser.OpenUrl(url, string.Empty);
            }
            else
            {
                melnovelVideoPlayer.OpenMelnovelVideo(TutorialsLessonListCollection.lessons[LessonListCollection.Category][index].videoId);
            }
        };

        // Every close of the in-app browser sends the "WatchedTutorialVideo" usage event.
        inAppBrowser.OnClose += delegate() { Peldevio.Usage.UsageEventDispatcher.TriggerUsageEvent("WatchedTutorialVideo"); };
    }
}
