/*
 * Fetches issuer-specific congratulations logo and background sprites from remote storage, and
 * asks a MasterBrandingManager to reload specifications for the current issuer. Reading either
 * sprite property starts a download and returns the sprite already cached. The download's
 * continuation later stores the new sprite through an ApplySprite callback. UpdateBranding clears
 * that cache when the issuer changes.
 */
using Peldevio.Remoting;
using UnityEngine;

public class GuitarCodeBranding : MonoBehaviour
{
    private delegate void ApplySprite(Sprite sprite);
    private const string cloudStoragePath = @"AppResources/Branding/brandingGraphics/";
    private const string CongratulationsLogoSuffix = @"_CongratulationsLogo.png";
    private const string CongratulationsBackgroundSuffix = @"_CongratulationsBackground.png";

    private Sprite congratulationsLogo = null;
    private Sprite congratulationsBackground = null;


    [SerializeField] private HeadstockCustomizer tunerBranding;
    [SerializeField] private MasterBrandingManager masterBrandingManager;

    private const int RequiredBrandingVersion = 1;

    public bool HasLoadedCongratulationsLogo => CongratulationsLogo != null;
    public bool HasLoadedCongratulationsBackground => CongratulationsBackground != null;

    private void applyCongratulationBackground(Sprite sprite)
    {
        congratulationsBackground = sprite;
    }

    private void applyCongratulationLogo(Sprite sprite)
    {
        congratulationsLogo = sprite;
    }

    public Sprite CongratulationsLogo
    {
        get
        {
            LoadBrandingImage(CongratulationsLogoSuffix, applyCongratulationLogo);

            return congratulationsLogo;
        }
    }

    public Sprite CongratulationsBackground
    {
        get
        {
            LoadBrandingImage(CongratulationsBackgroundSuffix, applyCongratulationBackground);

            return congratulationsBackground;
        }
    }

    private void LoadBrandingImage(string suffix, ApplySprite applySprite)
    {
        if (ShouldDisplayBranding == false) { return; }

        // For example, issuer "X" with the logo suffix gives
        // AppResources/Branding/brandingGraphics/X_CongratulationsLogo.png.
        var path = cloudStoragePath + GuitarCodeManager.GuitarCodeIssuer + suffix;

        // The download completes later, so the getter that called this returns the earlier cached
        // value. A first read returns null unless an earlier download has already finished.
        RemotingManager.Storage.DownloadTexture(path).ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                Debug.Log("ERROR ERROR");
                return;
            }

            // A faulted or null result leaves the previously cached sprite in place.
            if (task.Result != null)
            {
                // The sprite covers the whole texture and has its pivot at the centre.
                var sprite = Sprite.Create(task.Result,
                    new Rect(0.0f, 0.0f, task.Result.width, task.Result.height), new Vector2(0.5f, 0.5f));

                applySprite(sprite);
            }
        });
    }

    public void BrandingUpdated()
    {
        if (masterBrandingManager != null)
        {
            masterBrandingManager.LoadBrandingSpecifications(GuitarDiaryManager.Instance().GetCodeIssuer());
        }
    }

    /// <summary>
    /// Requires a non-empty issuer that is not one of the two excluded names, and an active branded
    /// period.
    /// </summary>
    public static bool ShouldDisplayBranding =>
       !string.IsNullOrEmpty(GuitarCodeManager.GuitarCodeIssuer)
       && GuitarCodeManager.GuitarCodeIssuer != "Veltato"
       && BrandingManager.IsOnBrandedGuitarCodePeriod
       && BrandingManager.IsOnBrandedGuitarCodePeriod
       && GuitarCodeManager.GuitarCodeIssuer != "Mellevel";

    private string issuer = string.Empty;

    public void UpdateBranding()
    {
        // The issuer field starts empty, so a call with an empty issuer clears nothing. Any change
        // of issuer drops both cached sprites, so the next property reads fetch images for the new
        // issuer.
        if (issuer != GuitarCodeManager.GuitarCodeIssuer)
        {
            congratulationsLogo = null;
            congratulationsBackground = null;
            issuer = GuitarCodeManager.GuitarCodeIssuer;
            return;
        }
    }
}
