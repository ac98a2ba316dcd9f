using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class FingerPickingTab : StateBehaviour
{
	#region public members
	// bpm bounds.
	public const float MinimumTempo = 30.0f;
	public const float MaximumTempo = 220.0f;

	public bool isPlaying = false;
	public FretboardController fretboardController;

	// The rect of the tab itself. This is used to animate the play indicator.
	public RectTransform tabulatureArea;

	// This is animated to indicate beat playback.
	public RectTransform playIndicator;

	public MusicXMLtabParser parser;

	// all drawn stuff will be instantiated as children of the ParentObject.
	public Transform tabParent;
	public GameObject tabElement;

	// the tab material will be read into this.
	public TabulatureElement[] barRepresentation;
	public Image[] stringRepresentation;

	public LayoutElementSizeSetter sizeSetter;

	// displays the chord symbol.
	public Text chordSymbolText;

	// displays the current speed.
	public Text bpmText;

	// displays the pattern name.
	public Text patternNameText;

	public GameObject strumPlayButton;
	public GameObject strumPauseButton;

	public Color thumb;
	public Color index;
	public Color middle;
	public Color ring;
	public Color colBPM;

	#endregion

	#region private variables

	// the player plays the song every strumming time.
	private float bpm = 80.0f;

	// if the strumming (pattern elapsed time / beat elapsed time) is at this %,
	// the songplayer will speed up for this time.
	private float prevBarPosition;
	private int nextStrumToHitIndex;

	private float strummingSpeedInMeasure = 1.0f;

	// the tempo of the strum parttern. it will be the tempo taken from the AudioSession.Engine.song.
	private float strumTempo = 100.0f;

	// alpha color for disabled.
	private Color disabledAlphaColor;

	// can't be controlled if nothing to play.
	private bool strummingEnabled = false;

	private bool disableSelection;

	// the bar position that will be read in from the FCAudioSession.Engine
	private float barPosition;

	private string videoUrl;

	// for animation.
	private float baseXPosForHand;

	public static bool StrummingPlaying = false;

	private int lastNote = 0, currentNote;

	#endregion

	#region unity standard

	public override void Enter ()
	{
		StopAllCoroutines ();
		SetUpPickingTab (overrideId);
	}

	public override void Exit()
	{
		StopAllCoroutines ();

		if (AudioSession != null) {
			AudioSession.PopContext ();
		}
	}

     public void StopPlaying()
    {
        barPosition = 0.0f;
        isPlaying = false;
        AudioSession.StopSong();
        UpdatePlayIndicator();
    }

	public void TogglePlaying()
	{
		if (strummingEnabled) {
			isPlaying = !isPlaying;
			if (isPlaying) {
				StartSong ();
			} else {
				StopPlaying ();
			}
		}
	}

	public void IncreaseBPM()
	{
		if (bpm < MaximumTempo && strummingEnabled) {
			SetBPM (bpm + 10.0f);
		}
	}

	public void DecreaseBPM()
	{
		if (bpm > MinimumTempo && strummingEnabled) {
			SetBPM (bpm - 10.0f);
		}
	}

	public void SetBPM(float amount)
	{
		strumTempo = amount;
		bpm = amount;
		AudioSession.ChangeTempo ((bpm - FCAudioSession.TEMPO_MIN) / (FCAudioSession.TEMPO_MAX - FCAudioSession.TEMPO_MIN));
		bpmText.text = "<color=#" + ColorUtility.ToHtmlStringRGB (colBPM) + ">" + bpm + "</color> BPM ";

		if(isPlaying)
		{
			AudioSession.ResetSong();
			StartSong();
			nextStrumToHitIndex = 0;
			barPosition = 0.0f;
		}
	}

	protected override void Update ()
    {
		base.Update();

        if (isPlaying)
        {
			if(AudioSession.Engine.barPosition > 1.0f)
			{
				AudioSession.ResetSong();
				AudioSession.StartSong(false);
			}

			barPosition = AudioSession.Engine.barPosition;
			UpdatePlayIndicator();

			// The note we want to stylize (?)
			currentNote = (int)(barPosition * barRepresentation.Length);
			// resize each string by highlight
			for (int i=0; i<6; i++)
			{
				// Our current beat in the measure
				int currentIndex = (int)(barPosition * barRepresentation.Length);

				if (currentIndex == barRepresentation.Length)
					currentIndex = barRepresentation.Length - 1;

				// Look befre we leep
				if (barRepresentation[currentIndex].strings[i].text!=string.Empty)
				{
					// Highlight colors
					switch (barRepresentation[currentIndex].fingerings[i])
					{
						case "T":
							stringRepresentation[i].color = thumb;
							break;
						case "1":
							stringRepresentation[i].color = index;
							break;
						case "2":
							stringRepresentation[i].color = middle;
							break;
						case "3":
							stringRepresentation[i].color = ring;
							break;
					}

					if (currentNote != lastNote)
					{
							StartCoroutine("PickEffect", barRepresentation[currentIndex].strings[i].transform.parent.Find("highlight").GetComponent<Image>());
					}
				}
				else
				{
					stringRepresentation[i].color = Color.grey;
				}
			}
			lastNote = currentNote;
		}
	}

	private void UpdatePlayIndicator()
	{
		playIndicator.anchoredPosition = new Vector2(Mathf.Lerp(0f,tabulatureArea.rect.width,barPosition) + 110, playIndicator.anchoredPosition.y);
	}

	#endregion

	public void StartSong()
	{
		barPosition = 0.0f;
		AudioSession.ResetSong();
		AudioSession.StartSong(false);
		isPlaying = true;
	}

	public Color FingeringColor(string finger)
	{
		switch(finger)
		{
			case "T":
				return thumb;
				
			case "1":
				return index;
				
			case "2":
				return middle;
				
			case "3":
				return ring;

			default:
				return Color.white;
		}
	}
	
	private IEnumerator PickEffect(Image halo){
		Transform scaler1 = halo.transform.parent;
		Color temp = halo.color;
		temp.a=1;
		while (temp.a > 0 && halo!=null){
			temp.a-=0.05f;
			if (temp.a < 0)
				temp.a = 0;
			halo.color=temp;
			scaler1.localScale = new Vector3(1.0f + 0.5f*temp.a, 1.0f + 0.5f*temp.a, 1);	
			yield return null;	
		}
		yield break;
	}

	#region setup functions

	// Reads the chord symbol.
	private void ReadChordSymbol()
	{
		chordSymbolText.text = " (" + parser.GetChordName() + " chord)  ";
	}

    private FCAudioSession audioSession;

	private FCAudioSession AudioSession
	{
		get
		{
			if(audioSession == null)
			{
				audioSession = FindObjectOfType<FCAudioSession>();
			}

			return audioSession;
		}
	}
	
    // Strum with the chord and strumming pattern selected.
    private Strum strumPattern;
    private string strumChord;

	// used to override whatever ChordLevel1_2 manager sends.
	string overrideId;

	public void OverrideCurrentSong(string pluckId)
	{
		overrideId = pluckId;
	}

    public void SetUpPickingTab(string strumOverride)
    {
		// delete all the children in the tab parent
		List<GameObject> children = new List<GameObject>();

		foreach(Transform child in tabParent.transform)
		{
			children.Add(child.gameObject);
		}

		children.ForEach(child => Destroy(child));

		// no matter what new song we get, you can't play it yet
		string patternId = null;

		strummingEnabled = false;
		strumPlayButton.GetComponent<Toggle> ().isOn = false;

		// figures out what pattern id we want to use
		if(CurrentSong.song != null && CurrentSong.song.strumPattern != null && strumOverride == null)
		{
			patternId = CurrentSong.song.strumPattern.ID;

			// updating bpm and tune.
			bpm = CurrentSong.song.tempo.bpm;
		}
		else
		{
			patternId = strumOverride;
			bpm = 80.0f;
		}

        Debug.Log(patternId);

        parser.InitializeReader("Fingerpicking_Patterns.xml");

        string[] thisSong = StrumToFingerPickingMapper.Map(patternId);

        AudioSession.PushContext(); 

        // hide the overlay in the fretboard for now.
        fretboardController.HideChordOverlay(true);

        Debug.Log(thisSong[0]);
        if (thisSong[0] != null)
        {

            parser.ReadUntilFirstBar(thisSong[0]);
            int[] noteTypes = parser.GetBeatType();
            barRepresentation = new TabulatureElement[noteTypes[0] * (8 / noteTypes[1])];
            Debug.Log(barRepresentation.Length);

            for (int i = 0; i < barRepresentation.Length; i++)
            {
                GameObject newElem = Instantiate(tabElement, tabParent);
                TabulatureElement rep = newElem.GetComponent<TabulatureElement>();
                barRepresentation[i] = rep;
                barRepresentation[i].Init();
            }

            Debug.Log(barRepresentation.Length);
            isPlaying = false;
            List<float[]> noteSequence = new List<float[]>();

            int beat = 0;
            while (true)
            {
                parser.ReadNote();
                if (parser.atMeasuresEnd)
                    break;

                float[] note = new float[3] { parser.GetString() - 1, parser.GetFret(), parser.GetDuration() };
                noteSequence.Add(note);

                // add labels to the strumbed strings
                int tempIndex = beat;
                barRepresentation[tempIndex].strings[(int)note[0]].text = string.Empty + (int)(note[1]);
                barRepresentation[tempIndex].strings[(int)note[0]].transform.parent.gameObject.SetActive(true);

                // show the fingerings here. So cool!
                barRepresentation[tempIndex].fingerings[(int)note[0]] = parser.GetFingering();
                barRepresentation[tempIndex].formatedFingeringLabel.text = barRepresentation[tempIndex].fingerings[(int)note[0]];
                barRepresentation[tempIndex].formatedFingeringLabel.transform.parent.gameObject.GetComponent<Image>().color = FingeringColor(barRepresentation[tempIndex].formatedFingeringLabel.text);

                barRepresentation[tempIndex].formatedFingeringLabel.transform.parent.parent.parent.gameObject.SetActive(true);

                beat += (int)(2 * note[2] / parser.GetDivisions());
            }

            AudioSession.createStrummingLoop(SongFormatter.fingerpickingToTimeEventContainer(noteSequence, (float)noteTypes[0] / noteTypes[1] * 4.0f * parser.GetDivisions(), 0), 60f, 4.0f * noteTypes[0] / noteTypes[1]);

            // setup tempo and displayed text.
            SetBPM(bpm);
            ReadChordSymbol();

            bpmText.text = "<color=#" + ColorUtility.ToHtmlStringRGB(colBPM) + ">" + bpm + "</color> BPM ";

            patternNameText.text = thisSong[1];

            // this control is enabled.
            strummingEnabled = true;
        }
        else
        {
            StopPlaying();
            chordSymbolText.text = "This song has no fingerpicking pattern yet.";
            bpmText.text = string.Empty;
            patternNameText.text = string.Empty;
        }
    }
	#endregion
}
