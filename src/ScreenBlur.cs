/*
 * Shows a blurred snapshot of the screen area under this Image. Enabling clears any old blur and
 * starts BlurScreen. BlurScreen waits out transitions and extra frames, reads the rect's pixels,
 * shrinks and blurs them, and sets the result as the sprite, with an optional CanvasGroup fade-in.
 * Hide fades out and then clears; disabling fires onDisableDispatch and clears at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;


[RequireComponent(typeof(Image))]
[RequireComponent(typeof(CanvasGroup))]
public class ScreenBlur : MonoBehaviour
{
    public UnityEvent onScreenImageCaptured;
    public UnityEvent onDisableDispatch;

    public float fadeInTime = 0.5f;
    public bool fadeIn = false;
    public int strength = 6;                        // number of times to pass over the blur
    public int numberOfFramesToWait = 0;            // allow animations to start before grabbing the screen image

    Image image;
    CanvasGroup cGroup;
    TextureBlur texBlur;
    Texture2D tex;
    Sprite blurSprite;

    RectTransform rt;
    WaitForEndOfFrame waitEndFrame;
    bool transitionJustStopped = false;
    
    void OnEnable()
    {
        if (rt == null) rt = GetComponent<RectTransform>();
        if (image == null) image = GetComponent<Image>();
        if (cGroup == null) cGroup = GetComponent<CanvasGroup>();
        if (waitEndFrame == null) waitEndFrame = new WaitForEndOfFrame();

        ClearBlur();
        Show(); 
    }

    void OnDisable()
    {
        onDisableDispatch.Invoke();
        ClearBlur();
    }

    void OnDestroy()
    {
        if (tex != null) Destroy(tex);
    }

    public void Show()
    {
        StartCoroutine(BlurScreen(fadeIn, numberOfFramesToWait));
    }

    public void Hide()
    {
        StartCoroutine("HideBlur");
    }

    public void ShowImmediate()
    {
        StartCoroutine(BlurScreen(false, 0));
    }

    IEnumerator BlurScreen(bool fade, int framesToWait)
    {
        
        
        transitionJustStopped = false;
        // Polls each frame while a screen transition runs. If it had to wait, it waits a further
        // 0.35 s after the transition ends.
        while (AnimateScreenTransition.IsTransitioning())
        {
            transitionJustStopped = true;
            yield return null;
        }
        if (transitionJustStopped)
            yield return new WaitForSeconds(.35f);
        
        for (int i = 0; i < framesToWait; i++)
        {
            yield return null;
        }
                
        // ReadPixels reads the current render target, so the capture waits until the frame has
        // finished rendering.
        yield return waitEndFrame;

        Vector3[] worldCorners = new Vector3[4];
        rt.GetWorldCorners(worldCorners);
        // Corner 0 is bottom-left and corner 2 is top-right, so the rect spans between them. It is
        // then used as the pixel rectangle for ReadPixels.
        Rect rect = new Rect(worldCorners[0].x, worldCorners[0].y, worldCorners[2].x - worldCorners[0].x, worldCorners[2].y - worldCorners[0].y);

        // The texture is rebuilt only when it is missing or its size differs. Width and height are
        // clipped at the screen's right and top edges; for example, x=100 and width=1000 on a
        // 1080-wide screen gives width 980.
        if (tex == null || tex.width != rect.width || tex.height != rect.height)
        {
            if (rect.width + rect.x > Screen.width)
            {
                rect.width = Screen.width - rect.x;
            }

            if (rect.height + rect.y > Screen.height)
            {
                rect.height = Screen.height - rect.y;
            }
            if (tex != null && image.sprite == null) Destroy(tex);
            tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        }

        if (rect.width < 2 || rect.height < 2)
        {
            Debug.Log("Rect is too small to render blur");
            yield break;
        }

        tex.ReadPixels(rect, 0, 0, false);
        onScreenImageCaptured.Invoke();
        // Shrinks each side to a quarter with integer division, for example 1080×1920 to 270×480.
        // This leaves a sixteenth of the pixels to blur.
        TextureScaler.scale(tex, tex.width / 4, tex.height / 4);
        yield return null;

        if (texBlur == null)
        {
            texBlur = new TextureBlur();
        }
        tex = texBlur.Blur(tex, strength, 2);
        tex.Apply();

        yield return null;

        // Destroys the old sprite, and also its texture when that texture is no longer the current
        // one.
        if (blurSprite != null)
        {
            if (blurSprite.texture != tex) Destroy(blurSprite.texture);
            Destroy(blurSprite);
        }
        blurSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        image.sprite = blurSprite;
        image.color = Color.white;

        if (fade)
        {
            cGroup.alpha = 0;
            float duration = fadeInTime;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                cGroup.alpha = elapsed / duration;
                yield return null;
            }
        }
    }

    IEnumerator HideBlur()
    {
        cGroup.alpha = 0;
        float duration = fadeInTime;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            cGroup.alpha = 1 - (elapsed / duration);
            yield return null;
        }

       ClearBlur();
    }

    void ClearBlur()
    {
        // Leaves the Image with no sprite and a fully transparent white color, so nothing shows
        // until the next capture.
        image.sprite = null;
        if (blurSprite != null) Destroy(blurSprite);
        Color c = Color.white;
        c.a = 0;
        image.color = c;
    }
}
