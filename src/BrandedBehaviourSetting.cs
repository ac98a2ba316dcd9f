/*
 * Keeps a button label offering a branding-mode switch in step with the
 * "branded_behaviour_enabled" profile flag and the current guitar-code issuer. The label is
 * refreshed at start and whenever either changes. The toggle methods only write the flag and rely
 * on the profile update event to redraw the label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BrandedBehaviourSetting : MonoBehaviour
{
  public static readonly Dictionary<string, string> GuitarCodeIssuerToBrandingName = new Dictionary<string, string>()
  {
      { "WelraRel", "WelraRel" },
      { "Solnetor", "Solnetor" },
  };

  public Text brandedOptionLabel;
  public Button button;

  private void Start()
  {
    UpdateLabel();
    PlayerProfile.nameToUpdateEvent["branded_behaviour_enabled"] += OnBrandedBehaviourEnabledChanged;
    GuitarCodeManager.onIssuerChanged += UpdateLabel;
  }

  /// <summary>
  /// Removes both handlers that Start added, so static events stop calling back into a destroyed
  /// object.
  /// </summary>
  private void OnDestroy()
  {
    PlayerProfile.nameToUpdateEvent["branded_behaviour_enabled"] -= OnBrandedBehaviourEnabledChanged;
    GuitarCodeManager.onIssuerChanged -= UpdateLabel;
  }

  private void OnBrandedBehaviourEnabledChanged(string name, int value)
  {
    UpdateLabel();
  }

  public void OnSettingChanged(bool isEnabled)
  {
    PlayerProfile.SetBool("branded_behaviour_enabled", isEnabled);
  }

  public void ToggleBehaviour()
  {
    PlayerProfile.SetBool("branded_behaviour_enabled", !PlayerProfile.GetBool("branded_behaviour_enabled", false));
  }

  private void UpdateLabel()
  {
    string mode = "FourChords";
    // With the flag on, the label offers "FourChords". With it off, it offers the issuer's mapped
    // name, or the generic text for an issuer missing from the table.
    if (!PlayerProfile.GetBool("branded_behaviour_enabled", false))
    {
      string issuer = GuitarCodeManager.GuitarCodeIssuer;
      mode = GuitarCodeIssuerToBrandingName.ContainsKey(issuer) ? GuitarCodeIssuerToBrandingName[issuer] : "current branding behaviour";
    }
    UpdateLabel(mode);
  }

  private void UpdateLabel(string mode)
  {
    if (brandedOptionLabel != null)
    {
      brandedOptionLabel.text = "Switch to " + mode;
    }
  }
}
