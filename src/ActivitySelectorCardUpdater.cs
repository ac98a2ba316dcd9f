/*
 * Builds one card per activity and hands it to the carousel view by list index, choosing a cover
 * sprite from Resources folders by activity type. Initialize drives the work; every card is the
 * same song prefab, and the cover lookup writes to one shared Image before the prefab is returned.
 */
using UnityEngine;
using Elnelix;
using UnityEngine.UI;
using System.Collections.Generic;

public class ActivitySelectorCardUpdater : Peldevio.BasicBehaviour
{

    [SerializeField]
    private ActivitySelectorCarouselView carouselView;

    [SerializeField]
    private Image coverImage;
    public int bufferSize;

    [SerializeField]
    private GameObject songPrefab;


    private IList<IActivity> activities;
    private int currentIndex;

    private string coverImagesBasePath = "AlbumCoversByGenre/";


    /// <summary>
    /// Passes the card for index i to UpdateActivityAtIndex, which maps it onto a carousel slot, so
    /// the carousel must already hold its elements.
    /// </summary>
    public void Initialize(IList<IActivity> activities){
        this.activities = activities;

        bufferSize = activities.Count;
        for (int i = 0; i < bufferSize; i++)
        {
            GameObject prefab = (i < this.activities.Count) ? createCardForActivity(this.activities[i]) : null;
            carouselView.UpdateActivityAtIndex(prefab, i);
        }
    }


    public void PrepareContent(int currentIndex){

    }


    private GameObject createCardForActivity(IActivity activity){
    
        if (activity is ISongPlayActivity)
        {
            ISongPlayActivity songActivity = (ISongPlayActivity)activity;
            
            //load cover art image
            Object[] sprites = Resources.LoadAll(coverImagesBasePath + songActivity.Genre, typeof(Sprite));
            // Song covers come from the genre folder, picked by a stable hash of the title so a
            // song always gets the same sprite.
            Sprite coverArt = (Sprite) sprites[getPseudoRandom(songActivity.Title, sprites.Length)];
            coverImage.sprite = coverArt;

        }
        else if (activity is IChordPracticeActivity)
        {
            coverImage.sprite = Resources.LoadAll<Sprite>(coverImagesBasePath + "ChordPractice")[0];
        }
        else if (activity is IStrumPracticeActivity)
        {
            coverImage.sprite = Resources.LoadAll<Sprite>(coverImagesBasePath + "StrumPractice")[0];
        }
        else
        {
            coverImage.sprite = Resources.LoadAll<Sprite>(coverImagesBasePath + "Other")[0];
        }
        return songPrefab;
    }


    /// <summary>
    /// Sums character codes and takes the remainder, e.g. "ab" gives 97+98=195, and 195 % 4 = 3.
    /// </summary>
    int getPseudoRandom(string seed, int range){
        int sum = 0;
        foreach (char c in seed)
        {
            sum += c;
        }
        return sum % range;
    }
}
