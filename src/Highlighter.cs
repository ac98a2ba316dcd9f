/*
 * Shows a single pulsing highlight over a target RectTransform, reached through a static instance
 * found by name. Highlight copies the target's layout, reparents the highlighter for draw order
 * and stores the timing; LateUpdate then fades the alpha up and down, tracks the target's size and
 * position, and StopAndCleanUp ends the pulse, returns to the base parent and runs onComplete. The
 * colour comes from SkinManager and is refreshed when the skin changes.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility;

public class Highlighter : MonoBehaviour
{

    public delegate void OnHighlightShowComplete();

    public GameObject highlight;
    public Image image;
    public SkinManager.SkinnedColor color;

    public struct HighlighterOptions
    {
        public bool stayOnTopOfAll;
        public float timeToShow;
        public Vector2 offsetForSize;
        public OnHighlightShowComplete onComplete;
    }

    public static HighlighterOptions DefaultOptions
    {
        get
        {
            HighlighterOptions options = new HighlighterOptions()
            {
                stayOnTopOfAll = true,
                timeToShow = 3,
                offsetForSize = new Vector2(-5, -5),
                onComplete = null
            };

            return options;
        }
    }

    private float timeToShow = 2; // default amount shown

    private OnHighlightShowComplete onComplete;

    private RectTransform highlightRect;
    private static Highlighter _instance;
    private bool showing = false;
    private RectTransform toHighlightRect;
    private float elapsed = 0;
    private Vector2 offsetForSize;
    private Transform baseParent;
    private Color skinnedColor;

    /// <summary>
    /// Returns false without changing anything while a highlight is showing, so a running pulse is
    /// never replaced from here.
    /// </summary>
    public static bool ShowHighlight(RectTransform toHighlightRect, HighlighterOptions options)
    {
        if (_instance.showing)
        {
            return false;
        }

        _instance.Highlight(toHighlightRect, options);

        return true;
    }

    public void Highlight(RectTransform target)
    {
        Highlight(target, new HighlighterOptions() { timeToShow = 2, stayOnTopOfAll = true });
    }

    public void Highlight(RectTransform target, HighlighterOptions options)
    {
        // Ends any previous highlight first, which runs its onComplete if it was still showing.
        StopAndCleanUp(true);

        // Starts fully transparent; LateUpdate raises the alpha.
        image.color = skinnedColor.ColorWithAlpha(0);
        highlight.SetActive(true);
        highlightRect.pivot = target.pivot;
        highlightRect.anchorMin = target.anchorMin;
        highlightRect.anchorMax = target.anchorMax;
        highlightRect.offsetMin = target.offsetMin;
        highlightRect.offsetMax = target.offsetMax;
        highlightRect.eulerAngles = target.eulerAngles;
        highlightRect.anchoredPosition = target.anchoredPosition;
        // The copied anchors and offsets are relative to the target's parent, which is why the
        // highlighter is reparented below.
        highlightRect.sizeDelta = target.sizeDelta + options.offsetForSize;


        showing = true;
        // A zero duration, as in a default-constructed options struct, becomes 2 seconds.
        if (options.timeToShow == 0)
        {
            options.timeToShow = 2;
        }

        this.toHighlightRect = target;

        timeToShow = options.timeToShow;
        onComplete = options.onComplete;
        offsetForSize = options.offsetForSize;


        if (!options.stayOnTopOfAll)
        {
            // Placed right after the target among its siblings, so it draws above the target but
            // below later siblings.
            transform.SetParent(target.parent, false);
            transform.SetSiblingIndex(target.GetSiblingIndex() + 1);
        }
        else
        {
            // Parenting to the target's parent keeps local values, then moving back to baseParent
            // keeps the resulting world pose; as last sibling it draws above the rest.
            transform.SetParent(target.parent, false);
            transform.SetParent(baseParent, true);

            transform.SetAsLastSibling();
        }
    }

    void Awake()
    {
        _instance = GameObject.Find("Highlighter").GetComponent<Highlighter>();
        highlightRect = highlight.GetComponent<RectTransform>();
        baseParent = transform.parent;

        if (Application.isPlaying)
        {
            SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        }

        OnSkinWasChanged();
    }

    void Update()
    {
        if (showing)
        {
            // Ends the highlight as soon as the target is hidden anywhere up its hierarchy.
            if (!toHighlightRect.gameObject.activeSelf || !toHighlightRect.gameObject.activeInHierarchy)
            {
                StopAndCleanUp(true);
            }
        }
    }

    void LateUpdate()
    {
        if (showing)
        {
            elapsed += Time.deltaTime;

            // pole animation
            image.color = skinnedColor.ColorWithAlpha(Mathf.Sin(Mathf.PI * Mathf.Pow(elapsed / timeToShow, 0.75f)));

            highlightRect.sizeDelta = toHighlightRect.sizeDelta + offsetForSize;
            highlightRect.position = toHighlightRect.position;

            if (elapsed > timeToShow)
            {
                StopAndCleanUp(true);
            }
        }
    }

    void OnDisable()
    {
        // Passes false so the hierarchy is not reparented while this object is being disabled.
        StopAndCleanUp(false);
    }

    void OnDestroy()
    {
        if (SkinManager.Instance != null)
        {
            SkinManager.Instance.onSkinWasChanged -= OnSkinWasChanged;
        }
    }

    private Transform GetNextToRootParent(Transform tf)
    {
        Transform par = tf.parent;

        for (; par.parent != par; par = par.parent)
        {
            if (par.parent == tf.root)
            {
                return par;
            }
        }

        return par;
    }

    private void StopAndCleanUp(bool returnToBase)
    {
        // Callable at any time; onComplete runs only if a highlight was showing, and showing is
        // cleared only after it returns.
        highlight.SetActive(false);
        timeToShow = 0;
        elapsed = 0;
        if (returnToBase)
        {
            RectTransform rc = GetComponent<RectTransform>();
            rc.anchoredPosition = Vector3.zero;
            rc.sizeDelta = Vector3.zero;
            rc.SetParent(baseParent, false);
            rc.SetAsLastSibling();
        }
        if (showing && onComplete != null)
        {
            Debug.Log("Finished \n");
            onComplete();
        }
        showing = false;
    }

    private void OnSkinWasChanged()
    {
        // With NONE the previously stored colour is kept.
        if (color != SkinManager.SkinnedColor.NONE)
        {
            skinnedColor = SkinManager.Instance.GetColor(color);
        }
    }
}
