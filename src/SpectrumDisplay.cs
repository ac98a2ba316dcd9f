/*
 * Draws a frequency spectrum inside this object's RectTransform as a row of equal-width bars, plus
 * a pool of marker points for peaks. Start must run first: it builds barCount bar and point
 * instances from the prefabs, laying the bars left to right with a top pivot and hiding all
 * points. Each display call then resets every bar or point and sets only those hit by the input.
 * Frequencies below maxFrequency map linearly to a bar index or x position, and magnitudes map to
 * a height scaled by displayRange.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI; 

public class SpectrumDisplay : MonoBehaviour
{
	public GameObject bar, point; 

	public int barCount = 2000; 

	public float displayRange = 100.0f; 

	public Color color = Color.white; 

	private RectTransform[] bars;
	private RectTransform[] points;

	private RectTransform container;

	private void Start()
	{
		// Allocate 

		bars = new RectTransform[barCount];
		points = new RectTransform[barCount];

		container = GetComponent<RectTransform>();

		// Create Bars 

		for (int i = 0; i < barCount; i++)
		{
			float width = container.rect.width;
			float height = container.rect.height;

			RectTransform newBar = Instantiate(bar).GetComponent<RectTransform>();

			newBar.gameObject.name = string.Format("Bar {0}", i);

			newBar.SetParent(container, false);

			// Each bar takes an equal slice of the width, so a 1000-unit container with 2000 bars
			// gives 0.5-unit bars placed at x = 0.5 * i.
			newBar.sizeDelta = new Vector2(width / barCount, height);
			newBar.pivot = new Vector2(0.5f, 1.0f);
			newBar.localPosition = new Vector2((width * i) / barCount, 0.0f);

			newBar.gameObject.GetComponent<Image>().color = color;

			bars[i] = newBar;
		}

		// Create Points 

		for (int i = 0; i < barCount; i++)
		{
			RectTransform newPoint = Instantiate(point).GetComponent<RectTransform>();

			newPoint.gameObject.name = string.Format("Point {0}", i);

			newPoint.SetParent(container, false);

			newPoint.gameObject.SetActive(false);

			points[i] = newPoint; 
		}
	}

	// Bar Display 

	public void DisplaySpectrum(float[] frequencies, float[] magnitudes, float maxFrequency)
	{
		float width = container.rect.width;
		float height = container.rect.height;

		// Reset Existing Bars 

		for(int i = 0; i < barCount; i++)
		{
			bars[i].localPosition = new Vector2(bars[i].localPosition.x, 0.0f);
		}

		// Display Spectrum 

		for (int i = 0; i < frequencies.Length; i++)
		{
			if (frequencies[i] < maxFrequency)
			{
				// Frequency maps linearly to a bar, so 5000 with maxFrequency 20000 and 2000 bars
				// gives index 500. Frequencies at or above the maximum were skipped by the check
				// above.
				int index = Mathf.FloorToInt((barCount * frequencies[i]) / maxFrequency);

				// This overload moves the bar vertically rather than resizing it. A magnitude of
				// -50 with displayRange 100 places it at half the container height, and 0 places
				// it at full height.
				bars[index].localPosition = new Vector2(bars[index].localPosition.x, height * (1.0f + (magnitudes[i] / displayRange)));
			}
		}
	}

	// Bin Display 

	public void DisplaySpectrum(IEnumerable<Analysis.Bin> bins, float maxFrequency, float sampleRate, int size)
	{
		float width = container.rect.width;
		float height = container.rect.height;

		// Reset Existing Bars 

		for (int i = 0; i < barCount; i++)
		{
			bars[i].sizeDelta = new Vector2(width / barCount, 0.0f);
		}

		// Display Spectrum 

		foreach(Analysis.Bin bin in bins)
		{
			Analysis.Point p = bin.ToPoint(sampleRate, size);

			if (p.frequency < maxFrequency)
			{
				int index = Mathf.FloorToInt((barCount * p.frequency) / maxFrequency);

				// This overload changes the bar's height instead. When several bins land on the
				// same index, each overwrites the last, so the last bin wins.
				bars[index].sizeDelta = new Vector2(width / barCount, height * (1.0f + (p.magnitude / displayRange)));
			}
		}
	}

	// Points Display

	public void DisplayPeaks(IList<float> frequencies, IList<float> magnitudes, float maxFrequency)
	{
		float width = container.rect.width;
		float height = container.rect.height;

		// Reset Existing Points 

		for (int i = 0; i < barCount; i++)
		{
			points[i].gameObject.SetActive(false);
		}

		// Set Points 

		for (int i = 0; i < frequencies.Count; i++)
		{
			// Points are filled in input order from index 0, so the i-th peak always uses the i-th
			// marker, whatever its frequency.
			points[i].gameObject.SetActive(true);
			points[i].localPosition = new Vector2(width * frequencies[i] / maxFrequency, height * (1.0f + (magnitudes[i] / displayRange)));
		}
	}

	public void DisplayPeaks(IEnumerable<Analysis.Point> peaks, float maxFrequency)
	{
		float width = container.rect.width;
		float height = container.rect.height;

		// Reset Existing Points 

		for (int i = 0; i < barCount; i++)
		{
			points[i].gameObject.SetActive(false);
		}

		// Set Points 

		int j = 0; 

		foreach(Analysis.Point p in peaks)
		{
			points[j].gameObject.SetActive(true);
			// The x position is proportional rather than bucketed into a bar slot, so a peak at
			// half of maxFrequency sits at half the width.
			points[j].localPosition = new Vector2(width * p.frequency / maxFrequency, height * (1.0f + (p.magnitude / displayRange)));

			j += 1; 
		}
	}
}
