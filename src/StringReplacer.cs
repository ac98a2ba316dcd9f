/*
 * Fills a Text label by replacing the first configured placeholder token with a number.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class StringReplacer : MonoBehaviour {



	public List<string> m_replaceableStrings;

	private Text m_textComponent;
	private string m_originalText;

	// Use this for initialization
	public void Start () {

	}
	
	public void ReplaceWithNumber(float newNumber)
	{
		if (m_textComponent == null) {
			m_textComponent = this.gameObject.GetComponent<Text>( );

			// The label text is captured once, so every later call replaces into the untouched
			// original and the token stays available for the next update.
			m_originalText = m_textComponent.text;
		}

		if (m_replaceableStrings.Count > 0 && m_textComponent != null)
		{
			m_textComponent.text = m_originalText.Replace( m_replaceableStrings[0], newNumber.ToString());
		}
	}
}
