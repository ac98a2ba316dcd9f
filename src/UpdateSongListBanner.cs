/// <summary>
/// Shows the banner only while a song catalog update is available and the banner is allowed, and gives
/// that same condition when a SongListContainerScaler asks whether to scale the list; each change calls
/// onScalingRequirementChanged so the layout is checked again. Setting AllowBanner to false hides
/// the banner right away.
/// </summary>
public class UpdateSongListBanner : SongListContainerScalerDelegate {

  private bool isUpdateAvailable;

  private bool allowBanner = true;
  public bool AllowBanner {
    get {
      return allowBanner;
    }

    set {
      allowBanner = value;
      if (!allowBanner) gameObject.SetActive(false);
    }
  }

  public void SongCatalogUpdateAvailableChanged(bool isAvailable) {
    isUpdateAvailable = isAvailable;
    gameObject.SetActive(isAvailable && allowBanner);
    onScalingRequirementChanged.Invoke();
  }

  public override bool ShouldScaleSongListContainer(SongListContainerScaler scaler) {
    return isUpdateAvailable && allowBanner;
  }
}
