using UnityEngine;
using System.Collections.Generic;
 
 [RequireComponent(typeof(RectTransform))]
 public class ActivitySelectorCarouselView : Peldevio.BasicBehaviour
 {   

    // this is probably bad practice / unnecessary.
    public static ActivitySelectorCarouselView instance = null;
    

    [SerializeField]
    private CurrentlyPlayingActivityCardAnimator currentlyPlaying;

    //inner angular position of carousel
    private float phase;

    //phase correction value (needed to fix motion blur bugs)
    [Range(0f, 1f)]
    public float phaseCorrection;

    [Range(0f, 1f)]
    public float transitionAcceleration, transitionDeceleration;

    private float relativePosition;

    //position within element list
    public float actualPosition;


    //pivor of whole carousel
    public Transform pointOfOrigin;

    //landing target of all objects
    public Transform target;


    [Range(0.08f, 0.3f)]
    public float transitionWidth = 0.2f;
    [SerializeField]
    [Range (100, 800)]
    private float a = 200;
    [SerializeField]
    [Range(100, 800)]
    private float b = 500;
    //number of selectors (can't be changed at runtime)
    public float membersCount;

    //how changes in actualPosition translate to changes in phase.
    private Vector2 P0 = new Vector2 (0f, 0f);
    private Vector2 P1 = new Vector2 (1f, 0f);
    private Vector2 P2 = new Vector2 (0f, 1f);
    private Vector2 P3 = new Vector2 (1f, 1f);


    //size of cards 
    public float memberSizeInPx = 400;

    // set of elements in the carousel.
    private List<CarouselElement> carouselElements = new List<CarouselElement>();

    // the CarouselElement container provides a reference to the GameObject being rendered in the carousel, and by extension to its RectTransform.
    // they also holds the information relative to the position of each individual member, viewed as an autonomous object.
    [RequireComponent(typeof(RectTransform))]
    internal class CarouselElement : MonoBehaviour {
        private RectTransform _rect;
        private float _size;
        internal GameObject graphics;

        // this is "one of" the phases. one is the actual phase of the element and the other one is the initial phase of the element.
        public float _localPhase;
        public float _refPhase;
        public bool isActive;

        // "Setup" is to be used to supply initial information about the given element.
        public void Setup(float offSet, float size){
            _localPhase = offSet;
            _size = size;
            _rect = gameObject.GetComponent<RectTransform>();
            _rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _size);
            _rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _size);
            _rect.localScale = Vector3.one;

            _refPhase = _localPhase;
            isActive = false;
        }


        // this function takes a phase value and updates its visual representation.
        public void UpdatePos (float t){
            //update the element phase:
            float phase = t + _localPhase;
            //if the phase is over the size of the circle, the element must "loop" and start back at the beggining of the circle.
            //this is done by subtracting a 2*PI amount from the actual phase.
            if (phase > 2*Mathf.PI || phase <= 0)
            {
                phase = (phase <= 0) ? phase + 2 * Mathf.PI : phase - 2*Mathf.PI;
            }
            //updates the drawing order according to the phase.
            _rect.SetSiblingIndex((int)((phase/(2*Mathf.PI))*(_rect.parent.childCount)));

            //updates the previous phase.
            _refPhase = phase;
            _rect.localPosition = instance.Orbit(phase, this);

            if (isActive){
                float size = instance.smallCardSize();
                _rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
                _rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
            }else{
                _rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Sin(phase/2)*_size);
                _rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Sin(phase/2)*_size);
            }
        }

        public void UpdateGraphics(GameObject prefab){
            if (graphics != null) Destroy(graphics);
            if (prefab != null) graphics = Instantiate(prefab, gameObject.transform, false);
        }
    }

    public void Initialize(int elementCount){

        if(instance != null)
        {
            Destroy(this);
        }
        else
        {
            instance = this;
        }

        membersCount = elementCount;
        //instantiate a number of selectors equal to the value of membersCount
        for (int i = 0; i < membersCount; i++)
        {
            //instantiate a game object, name it and parent set it to the desired element.
            GameObject tmp = new GameObject();
            tmp.name = "Object-" + i;
            tmp.transform.SetParent(pointOfOrigin);

            //add to 'carouselelements' component of a new gameobject
            
            carouselElements.Add(tmp.AddComponent<CarouselElement>());
            //the 'setup' method is then run with the correct initial phase for the object
            //and the desired size
            carouselElements[i].Setup((float)i / membersCount * 2 * Mathf.PI, memberSizeInPx);


        }
    }

    public void RenderInElementPosition(float elementPosition){
        actualPosition = elementPosition;
        UpdatePos();
    }

    public void UpdateActivityAtIndex(GameObject prefab, int index){
        carouselElements[mod((int)(membersCount/2) - index, (int)membersCount)].UpdateGraphics(prefab);
    }
    
    
    public void SetRecentlyPlayedIndex(int index){
        int circIndex = mod((int)(membersCount/2) - index, (int)membersCount);
        Debug.LogWarning("Activating index: " + circIndex);
        for (int i = 0; i < membersCount; i++)
        {
            if (i == circIndex) carouselElements[i].isActive = true;
            else carouselElements[i].isActive = false;
        }
    }

    //should envelop the visual effect of the card moving to the upper-right corner. 
    internal float smallCardSize(){
        return currentlyPlaying.GetSize();
    }


    //the "Orbit" function provides cartesian coordinates based on the input angle
    //in form of a Unity Vector3 and consideing the radii of the elipse.
    internal Vector3 Orbit(float t, CarouselElement element){
        //focus effects should be envelopped here
        if(element.graphics != null){
            if (Mathf.Abs(t - Mathf.PI) < transitionWidth)
            {
                float animFactor = Mathf.Abs(t - Mathf.PI) / transitionWidth;
                element.graphics.GetComponent <CardDisplayController>().Focus(animFactor);
                if (element.isActive){

                    return transform.InverseTransformPoint(currentlyPlaying.GetRect(animFactor));

                }else{
                    return new Vector3(Mathf.Lerp(target.localPosition.x - pointOfOrigin.localPosition.x, a*Mathf.Cos(t), animFactor), Mathf.Lerp(target.localPosition.y - pointOfOrigin.localPosition.y, b*Mathf.Sin(t), animFactor), 0f);
                }
            }
            else
            {
                element.graphics.GetComponent<CardDisplayController>().Focus(1);
            }
        }

        if (element.isActive)
        {
            return transform.InverseTransformPoint(currentlyPlaying.GetRect(1));
        }
        else
        {
            return new Vector3(a * Mathf.Cos(t), b * Mathf.Sin(t), 0f);
        }
    }

    //this is needed since the default modulus operator in C# is weird with negative numbers.
    private int mod(int x, int m) {
        int r = x%m;
        return r<0 ? r + m : r;
    }
    private void UpdatePos(){
        float position = actualPosition % 1;
        P1 = new Vector2 (transitionAcceleration, 0f);
        P2 = new Vector2 (1-transitionDeceleration, 1f);
        Vector2 l1 = Vector2.Lerp(P0, P1, position);
        Vector2 l2 = Vector2.Lerp(P1, P2, position);
        Vector2 l3 = Vector2.Lerp(P2, P3, position);
        Vector2 Q0 = Vector2.Lerp(l1, l2, position);
        Vector2 Q1 = Vector2.Lerp(l2, l3, position);
        relativePosition = Vector2.Lerp(Q0, Q1, position).y;

        phase = 2*(((int)actualPosition + relativePosition) + phaseCorrection) * Mathf.PI/membersCount;
        

        //this is always supposed to be positive.
        if (phase<0) phase += 2 * Mathf.PI;
        phase = phase % (2 * Mathf.PI);

        if (carouselElements.Count > 0){
            foreach (CarouselElement z in carouselElements)
            {
                z.UpdatePos(phase);
            }
        }


    }
    
    
}
