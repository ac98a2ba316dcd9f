/*
 * Switches the app into a branded mode while the branding period is active, the guitar-code issuer
 * equals IssuerIdentifier, and the "branded_behaviour_enabled" profile flag is set. In that mode
 * it swaps the chord image bundle and chord definitions, fixes the chord level, and takes over the
 * song catalog delegate. When any condition drops, it restores the defaults and the chord level
 * the player had before. A coroutine waits until the branding end time so the mode is turned off
 * without an outside event.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class WelraRelManager : OnlineSongCatalogDelegate
{
    public const string IssuerIdentifier = "WelraRel";
    public const ChordLevel FixedChordLevel = ChordLevel.Hard;
    public const string ImageBundle = "chordstillswelrarel";
    const string PlayerProfileKeyChordLevel = "GITC_USER_CHORD_LEVEL";

    [SerializeField]
    OnlineSongCatalog songCatalog;
    [SerializeField]
    OnlineSongCatalogDelegate defaultDelegate;
    [SerializeField]
    TextAsset chordDefinition;
    Coroutine checkBrandingCoroutine;

    public UnityEvent onBeginBrandedBehaviour;
    public UnityEvent onEndBrandedBehaviour;

    // Use this for initialization
    void Start()
    {
        // Listens for profile-flag changes, issuer changes and branding changes, then applies the
        // current state once at startup.
        PlayerProfile.nameToUpdateEvent["branded_behaviour_enabled"] += OnBrandedBehaviourEnabledChanged;

        GuitarCodeManager.onIssuerChanged += OnIssuerChanged;

        BrandingManager.onBrandingChanged += OnBrandingStatusChanged;

        UpdateBehaviour(GuitarCodeManager.GuitarCodeIssuer, PlayerProfile.GetBool("branded_behaviour_enabled", false));
    }

    void OnDestroy()
    {
        PlayerProfile.nameToUpdateEvent["branded_behaviour_enabled"] -= OnBrandedBehaviourEnabledChanged;
        GuitarCodeManager.onIssuerChanged -= OnIssuerChanged;
        BrandingManager.onBrandingChanged -= OnBrandingStatusChanged;
    }

    void OnBrandedBehaviourEnabledChanged(string name, int value)
    {
        var flag = value == 1;
        UpdateBehaviour(GuitarCodeManager.GuitarCodeIssuer, flag);
    }

    void OnIssuerChanged(string issuer)
    {
        OnBrandingStatusChanged();
    }

    void OnBrandingStatusChanged()
    {
        if (BrandingManager.IsOnBrandedGuitarCodePeriod && GuitarCodeManager.GuitarCodeIssuer == IssuerIdentifier)
        {
            PlayerProfile.SetBool("branded_behaviour_enabled", true);
        }

        UpdateBehaviour(GuitarCodeManager.GuitarCodeIssuer, PlayerProfile.GetBool("branded_behaviour_enabled", false));
    }

    /// <summary>
    /// Stops any running end-of-period check first, so only one check is ever pending.
    /// </summary>
    void UpdateBehaviour(string issuer, bool enabled)
    {
        if (checkBrandingCoroutine != null)
        {
            StopCoroutine(checkBrandingCoroutine);
            checkBrandingCoroutine = null;
        }

        if (BrandingManager.IsOnBrandedGuitarCodePeriod && issuer == IssuerIdentifier && enabled)
        {
            // Saves the player's own chord level only once, so repeated branded activations do not
            // overwrite it with FixedChordLevel.
            if (!PlayerProfile.HasProperty(PlayerProfileKeyChordLevel))
            {
                PlayerProfile.SetProperty(PlayerProfileKeyChordLevel, (int)GuitarDiaryManager.Instance().GetCurrentChordLevel());
            }


            ChordMediaManager.ImageBundle = ImageBundle;
            ChordService.ChordDefinition = chordDefinition.text;
            GuitarDiaryManager.Instance().SetCurrentChordLevel(FixedChordLevel, true);
            ChordService.chordLevel = FixedChordLevel;
            songCatalog.Delegate = this;

            onBeginBrandedBehaviour.Invoke();

            checkBrandingCoroutine = StartCoroutine(CheckBrandingCoroutine());
        }
        else
        {
            ChordMediaManager.ImageBundle = ChordMediaManager.DefaultImageBundle;
            ChordService.ChordDefinition = null;
            // Restores and then deletes the saved level, so leaving branded mode twice does not
            // restore it twice.
            if (PlayerProfile.HasProperty(PlayerProfileKeyChordLevel))
            {
                var storeChordLevel = (ChordLevel)PlayerProfile.GetProperty(PlayerProfileKeyChordLevel, (int)GuitarDiaryManager.Instance().GetCurrentChordLevel());
                GuitarDiaryManager.Instance().SetCurrentChordLevel(storeChordLevel, true);
                ChordService.chordLevel = storeChordLevel;
                PlayerProfile.DeleteProperty(PlayerProfileKeyChordLevel);
            }
            songCatalog.Delegate = defaultDelegate;
            onEndBrandedBehaviour.Invoke();
        }
    }

    /// <summary>
    /// Sleeps until BrandingEnd, then rechecks, and switches the behaviour off once the period has
    /// ended.
    /// </summary>
    IEnumerator CheckBrandingCoroutine()
    {
        while (BrandingManager.IsOnBrandedGuitarCodePeriod && GuitarCodeManager.GuitarCodeIssuer == IssuerIdentifier)
        {
            yield return new WaitForSeconds((float)BrandingManager.BrandingEnd.Subtract(DateTime.UtcNow).TotalSeconds);

            if (!BrandingManager.IsOnBrandedGuitarCodePeriod)
            {
                OnBrandingStatusChanged();
            }
        }
    }
}
