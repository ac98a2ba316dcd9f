/*
 * Rotates through a list of text tips. Every m_displayTime seconds, Update starts a FadeSwipe
 * coroutine, which moves the ticker vertically on a sine wave and fades its CanvasGroup on a
 * cosine, swapping in the next tip while the ticker is hidden. The first OnEnable is skipped
 * because Unity calls it before Start, which is where the text, CanvasGroup and first tip are set
 * up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TipTicker : MonoBehaviour {
    public GameObject m_tickerText;
    public Text m_toolTipText;

    public float m_displayTime = 3;
    [Tooltip("How fast should animation go?")]
    public float m_speed = 2;
    [Tooltip("Distance for text to move")]
    public float m_movement = -1.5f;
    [Tooltip("-1 fully invisible, 1 fully visible through animation")]
    public float m_alphaShift = 0.2f;
	public List<string> m_tips;
    private int _tipIndex;
    private float _tipTimer;
    private bool _skipInitial = true;

    Text _textPart;
    CanvasGroup _canvasPart;
    Vector3 _originalPos;

	// Use this for initialization
	void Start () {
        _textPart = m_toolTipText;
        _canvasPart = m_tickerText.GetComponent<CanvasGroup>();
        _originalPos = m_tickerText.GetComponent<RectTransform>().localPosition;
        _tipIndex = Random.Range(0, m_tips.Count);
        _textPart.text = m_tips[_tipIndex];
        _tipTimer = m_displayTime;
    }

    void OnEnable()
    {
        if (_skipInitial)
        {
            _skipInitial = false;
        }
        else
        {
            StartCoroutine(FadeSwipe());
            _tipTimer = m_displayTime;
        }
    }

    private void Update()
    {
        _tipTimer -= Time.deltaTime;
        if(_tipTimer <= 0)
        {
            if(m_tips.Count > 0)
            {
                StartCoroutine(FadeSwipe());
                _tipTimer = m_displayTime;
            }
        }
    }

    IEnumerator FadeSwipe()
    {
        float progress = 0;
        // One full cycle of the wave. Progress grows by twice the frame time, so a cycle with
        // nothing skipped lasts about π seconds.
        float maxProgress = 2 * Mathf.PI;
        bool tipSwitched = false;
        do
        {
            yield return null;
            progress += Time.deltaTime * 2;
            float position = m_movement * Mathf.Sin(progress);
            _canvasPart.alpha = Mathf.Cos(progress) + m_alphaShift;
            Vector3 tipBoxPos = m_tickerText.GetComponent<RectTransform>().localPosition;
            tipBoxPos.y = position * 100;
            m_tickerText.GetComponent<RectTransform>().localPosition = tipBoxPos;
            if (progress > maxProgress * 0.5f && !tipSwitched)
            {
                tipSwitched = true;
                _tipIndex++;
                if (_tipIndex >= m_tips.Count)
                {
                    _tipIndex = 0;
                }
                _textPart.text = m_tips[_tipIndex];
            }
            else
            {
                // Skips most of the stretch where alpha is below zero. With m_alphaShift 0.2 the
                // window runs from 0.6π to 1.4π, so progress jumps from about 0.6π to 1.4π and the
                // next frame passes π and swaps the tip. With m_movement -1.5, y goes from about
                // -143 to +143 at the jump.
                if (progress > Mathf.PI * 0.5f + m_alphaShift * 0.5f * Mathf.PI &&
                    progress < Mathf.PI * 1.5f - m_alphaShift * 0.5f * Mathf.PI)
                {
                    progress = Mathf.PI * 1.5f - m_alphaShift * 0.5f * Mathf.PI;
                }
            }
        } while (progress < maxProgress);
    }

}
