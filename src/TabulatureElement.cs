using UnityEngine;
using UnityEngine.UI;

//wrapper for UI elements of a single beat of tabulature
public class TabulatureElement : MonoBehaviour {

    public Text[] strings;
    public string[] fingerings;


    //text to denote the selected fingering
    public Text formatedFingeringLabel;

    public void Init()
    {
        //6 'strings' on a guitar, need to track 6 fingerings for playback
        fingerings = new string[6];
    }
}
