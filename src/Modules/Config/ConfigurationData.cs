/*
 * Serializable holders for the intro-screen test setup and the purchase-screen layout, filled by
 * the monetization option's serializer and defaults.
 */
using System.Collections.Generic;

namespace Modules.Config {

	[System.Serializable]
	public class IntroScreenConfig {

		private IntroModel.IntroScreenVariant testGroup;

		private string campaignPurchase;

    /// <summary>
    /// Both arguments are optional, so new IntroScreenConfig() gives controlGroup with product id
    /// default; the properties can only be set here.
    /// </summary>
    public IntroScreenConfig(IntroModel.IntroScreenVariant group = global::IntroModel.IntroScreenVariant.controlGroup, string productId = "default") {
      TestGroup = group;
      CampaignPurchase = productId;
    }

		public IntroModel.IntroScreenVariant TestGroup {
			get {
				return testGroup;
			}
			private set {
				testGroup = value;
			}
		}

		public string CampaignPurchase {
			get { 
				return campaignPurchase;
			}
			private set { 
				campaignPurchase = value;
			}
		}
	}

	[System.Serializable]
	public class PurchaseScreenConfig {

		public string assetBundle;

		public string prefab;

		public IList<string> availableProducts;

    public IDictionary<string, string> textAssets;

    /// <summary>
    /// Both collections start empty, never null.
    /// </summary>
    public PurchaseScreenConfig() {
      availableProducts = new List<string>();
      textAssets = new Dictionary<string, string>();
    }
  }
}
