using Peldevio.Config;

namespace Modules.Config {
  public interface IMonetizationOption : IOption {
    bool CTAButtonVisibilityInPlayerScreen { get; }

    bool CTAButtonVisibilityInSonglist { get; }

    IntroScreenConfig IntroScreenConfig { get; }

    PurchaseScreenConfig PurchaseScreenConfig { get; }
  }
}
