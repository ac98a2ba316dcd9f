/*
 * Lays pages side by side inside a container, scrolls the container to a fractional page position,
 * and tweens that position so it settles on whole pages. The shared state is activePosition. A
 * drag changes it directly through SlowMove. A release goes through MoveToDirection, which either
 * steps to the next or previous page or snaps to the nearest one. Every change ends in
 * UpdatePositions, which moves the container, the parallax and the indicator dots. Initialize must
 * run first, because it places the pages and builds the indicators.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


namespace Peldevio{
public class PaginationController : MonoBehaviour
{
    public Image backgroundImage;
    public ParallaxController parallaxController;
    public Transform paginatedViewContent;
    [Range(0.2f, 2)]
    public float positionScaler;
    public RectTransform paginationRect;
    public RectTransform[] pages;
    public GameObject pageIndicator;
    public Transform pageIndicatorRoot;
    [SerializeField]
    private GameObject[] pageIndicators;
    public float animationTime;
    [Range(0, 1)]
    public float easeMinimumTime;
    public float snapInEaseStartingThreahold;
    public float activePosition;
    private float currentPage, lastCurrentPage;
    private Tweener pageTween;

    public void InitializePremade(){
        Initialize();
    }

    public void Initialize(List<RectTransform> newPages = null, Sprite newBackground = null){

        // Set the background
        if(newBackground != null){
            backgroundImage.sprite = newBackground;
        }

        // Set the pages
        if(newPages != null){
            pages = new RectTransform[newPages.Count];
            for(int i=0; i < newPages.Count; i++){
                pages[i] = newPages[i];
                pages[i].SetParent(paginatedViewContent);
                pages[i].localScale = Vector3.one;
            }
        }

        // Setup PageIndicators
        if(pageIndicator != null){
            pageIndicators = new GameObject[pages.Length];
        }
        for(int i=0; i < pages.Length; i++){
            pages[i].gameObject.SetActive(true);
            // Each page sits one scaled width to the right of the previous one; with width 1000
            // and positionScaler 1, page 2 sits at x 2000.
            pages[i].anchoredPosition = new Vector2(positionScaler*paginationRect.rect.width*i, 0);
            if(pageIndicator != null){
                pageIndicators[i] = Instantiate (pageIndicator, pageIndicatorRoot).transform.GetChild (0).gameObject;
            }
        }
        
        currentPage = 0;
        UpdatePositions();
    }

    /// <summary>
    /// Shifts the container left by activePosition scaled widths. It gives the parallax the 0 to 1
    /// fraction of the way to the last page, and shows only the nearest page's indicator.
    /// </summary>
    private void UpdatePositions(){

        // Update position
        paginationRect.anchoredPosition = new Vector2(-paginationRect.rect.width*positionScaler*activePosition, 0);
        if(parallaxController != null){
            parallaxController.SetPosition(activePosition /  Mathf.Max(1, pages.Length-1) );
        }

        // Update pageindicators
        foreach(GameObject go in pageIndicators){
            go.SetActive(false);
        }
        if(pageIndicators != null && pageIndicators.Length > 0){
            // Adding 0.5 before truncating rounds to the nearest page, so 1.4 lights indicator 1
            // and 1.6 lights indicator 2.
            pageIndicators[(int) (activePosition+0.5f) ].SetActive(true);
        }
    }

    public void MoveToPosition(float pos, bool easeIn = false)
    {
        // A running tween is stopped first so that two tweens never write activePosition at once.
        pageTween.Kill();

        if(pos >= pages.Length){
            pos = pages.Length-1;
        }

        float minimumTime = easeIn ? easeMinimumTime : 0;
        // Duration grows with distance in pages; with easeIn, 2 pages and easeMinimumTime 0.3 give
        // 2*0.7+0.3 = 1.7 times animationTime, and without it exactly 2, so short snaps keep a
        // floor.
        float normalizedDistanceToPage = (Mathf.Abs(pos-activePosition)*(1-minimumTime) + minimumTime);

        pageTween = DOTween.To(
            () => activePosition,
            x => {activePosition = x;},
            pos,
            normalizedDistanceToPage * animationTime
        ).OnUpdate(UpdatePositions);

        if(easeIn){
            pageTween.SetEase(Ease.OutQuad);
        } else {
            pageTween.SetEase(Ease.OutQuad);
        }
        pageTween.Play();
    }

    public void MoveToDirection(Vector2 direction){
        // Only a clearly horizontal gesture (more than 1.5 times the vertical) flips a page, and a
        // rightward swipe goes back.
        if(Mathf.Abs(direction.x) > 1.5f*Mathf.Abs(direction.y)){
            if(direction.x > 0){
                MoveToPrevious();
            } else {
                MoveToNext();
            }
        } else {
            SnapToNearest(direction);
        }
    }

    public void MoveToNext(){
        // On the last page currentPage stays put, but the tween still retargets it so a partial
        // drag settles back.
        if(currentPage <= pages.Length-2){
            currentPage += 1;
        }
        MoveToPosition(currentPage);
    }

    public void MoveToPrevious(){
        if(currentPage >= 1){
            currentPage -= 1;
        }
        MoveToPosition(currentPage);
    }

    public void SlowMove(Vector2 positionDelta){
        pageTween.Kill();
        // Pixels dragged become a fraction of a page via the on-screen width; dragging left
        // (negative x) advances.
        activePosition += -positionDelta.x / RectTransformToScreenSpace(paginationRect).width;

        if(activePosition < 0){
            activePosition = 0;
        }else if(activePosition > pages.Length-1){
            activePosition = pages.Length-1;
        }

        UpdatePositions();
    }

    public void SnapToNearest(Vector2 positionDelta){
        // Rounds to the nearest page; a gesture no longer than the threshold snaps with easeIn and
        // its minimum time.
        currentPage = (int) (activePosition+0.5f);
        MoveToPosition(currentPage, positionDelta.sqrMagnitude <= snapInEaseStartingThreahold*snapInEaseStartingThreahold);
    }

    /// <summary>
    /// Builds a screen rect from world position and lossy scale, measuring y from the top of the
    /// screen.
    /// </summary>
    public static Rect RectTransformToScreenSpace(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        return new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
    }
}
}
