/*
 * Cycles a Text label through one to five dots, stepping every half second of game time. phase
 * starts at 1 and is incremented before drawing, so the first label shows two dots, then 3, 4, 5,
 * 1, 2.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingAnim : MonoBehaviour
{
    private Text label;
    private float lastChange;
    private const float timeBetween = 0.5f;

    private int phase = 1;

    // Use this for initialization
    void Start()
    {
        label = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time > lastChange + timeBetween)
        {
            lastChange = Time.time;

            phase++;

            if (phase > 5)
                phase = 1;

            if (label != null)
            {
                string phaseStr = string.Empty;

                for (int i = 0; i < phase; i++)
                {
                    phaseStr += ".";
                }

                label.text = phaseStr;
            }
        }
    }
}
