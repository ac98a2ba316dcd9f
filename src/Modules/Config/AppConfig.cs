/*
 * Holds three remotely configurable app options (monetization, launch and songbook), each as a
 * serializable representation wrapped by a read-only option object, with one fixed default
 * instance and one live instance. On start, once the remoting layer has left its uninitialized
 * state, the defaults are serialized to JSON and registered as the remote config's default values,
 * then every key is read back and parsed into the live instances. LoadConfiguration is also
 * attached to the config-changed event, so the live instances' representations are replaced on
 * each change while callers keep the same option objects.
 */
#define UTILITY_LOG_MESSAGE

using System.Collections.Generic;
using UnityEngine;
using Peldevio;
using Peldevio.Remoting;
using Peldevio.Remoting.Utility;
using Peldevio.Config;
using Peldevio.Utility;
using SimpleJSON;

namespace Modules.Config {

  public class AppConfig : SingletonBehaviour<AppConfig> {
    
    /* Remote Config Keys */

    [SerializeField]
    private bool useMonetizationOptionTestValue;

    [SerializeField]
    private string monetizationOptionTestValue;

    /// <summary>
    /// Key names under which each option's JSON is stored in the remote config; each key is used
    /// both to register a default and to read the current value.
    /// </summary>
    private const string monetizationOptionConfigKey = "monetization_option";

    private const string LaunchOptionRemoteConfigKey = "launch_option";

    private const string SongbookOptionRemoteConfigKey = "songbook_option";

    private string MonetizationOptionConfigKey {
      get {
        return monetizationOptionConfigKey;
      }
    }

    /* ---------------------- MonetizationOption ---------------------- */

    [System.Serializable]
    private class MonetizationOptionRepresentation : JsonOptionRepresentation<MonetizationOptionRepresentation, MonetizationOptionSerializer> {

      public bool CTAButtonVisibilityInPlayerScreen;

      public bool CTAButtonVisibilityInLearningPath;

      public IntroScreenConfig introScreenConfig;

      public PurchaseScreenConfig purchaseScreenConfig;
    }

    private class MonetizationOptionSerializer : ISerializer<MonetizationOptionRepresentation> {

      /// <summary>
      /// Builds the monetization JSON by hand. Assigning through chained indexers creates the
      /// nested objects, so experiment ends up as an object holding an empty id and group. The
      /// booleans are written as their ToString text, True or False, which Deserialize reads back
      /// with AsBool.
      /// </summary>
      public string Serialize(object source) {
        
        var rep = source as MonetizationOptionRepresentation;

        var json = JSON.Parse("{}");

        // Test Experiment Id and Test Group for test purposes below

        json["experiment"]["id"] = string.Empty;

        json["experiment"]["group"] = string.Empty;

        json["CTAButtonVisibilityInLearningPath"] = rep.CTAButtonVisibilityInLearningPath.ToString();

        json["CTAButtonVisibilityInPlayerScreen"] = rep.CTAButtonVisibilityInPlayerScreen.ToString();

        // A null intro or purchase section is left out of the JSON entirely rather than written as
        // empty.
        if (rep.introScreenConfig != null) {
          json["introScreenConfig"]["testGroup"] = rep.introScreenConfig.TestGroup.ToString();
          json["introScreenConfig"]["campaignPurchase"] = rep.introScreenConfig.CampaignPurchase;
        }

        if (rep.purchaseScreenConfig != null) {
          json["purchaseScreenConfig"]["assetBundle"] = rep.purchaseScreenConfig.assetBundle;
          json["purchaseScreenConfig"]["prefab"]["name"] = rep.purchaseScreenConfig.prefab;

          // Reading AsArray through the not-yet-existing node creates the availableProducts array
          // in place, and each product id is appended in list order.
          var productsArray = json["purchaseScreenConfig"]["prefab"]["availableProducts"].AsArray;
          foreach (var availableProduct in rep.purchaseScreenConfig.availableProducts) {
            productsArray.Add(availableProduct);
          }

          // textAssets is set to a fresh object first, so an empty dictionary still serializes as
          // an empty object; each pair then becomes a string property.
          json["purchaseScreenConfig"]["prefab"]["textAssets"] = new JSONObject();
          foreach(KeyValuePair<string, string> pair in rep.purchaseScreenConfig.textAssets) {
            json["purchaseScreenConfig"]["prefab"]["textAssets"][pair.Key] = pair.Value;
          }
        }

        return JSONPrettyPrint.Prettify(json.ToString());
      }

      /// <summary>
      /// Parses JSON produced by Serialize or supplied remotely. The intro and purchase sections
      /// are always constructed, even when the JSON lacks them; the experiment block is not read
      /// here.
      /// </summary>
      public MonetizationOptionRepresentation Deserialize(string data) {

        var json = JSONNode.Parse(data);

        var result = new MonetizationOptionRepresentation();

        result.CTAButtonVisibilityInLearningPath = json["CTAButtonVisibilityInLearningPath"].AsBool;
        result.CTAButtonVisibilityInPlayerScreen = json["CTAButtonVisibilityInPlayerScreen"].AsBool;

        // Starts as controlGroup so a missing or unrecognised testGroup falls back to it: variantB
        // maps to variantB, while an unknown name such as variantX stays controlGroup.
        var introScreenGroup = IntroModel.IntroScreenVariant.controlGroup;

        switch (json["introScreenConfig"]["testGroup"].Value) {
          case "controlGroup":
            introScreenGroup = IntroModel.IntroScreenVariant.controlGroup;
            break;
          case "variantA":
            introScreenGroup = IntroModel.IntroScreenVariant.variantA;
            break;
          case "variantB":
            introScreenGroup = IntroModel.IntroScreenVariant.variantB;
            break;
          case "variantC":
            introScreenGroup = IntroModel.IntroScreenVariant.variantC;
            break;
        }

        // campaignPurchase is passed as a JSONNode, which SimpleJSON converts implicitly to the
        // string the constructor takes.
        result.introScreenConfig = new IntroScreenConfig(introScreenGroup, json["introScreenConfig"]["campaignPurchase"]);

        result.purchaseScreenConfig = new PurchaseScreenConfig();
        result.purchaseScreenConfig.assetBundle = json["purchaseScreenConfig"]["assetBundle"];
        result.purchaseScreenConfig.prefab = json["purchaseScreenConfig"]["prefab"]["name"];
        // Each element of the array is appended, in array order, to the list created by the
        // PurchaseScreenConfig constructor.
        foreach (KeyValuePair<string, JSONNode> pair in json["purchaseScreenConfig"]["prefab"]["availableProducts"]) {
          result.purchaseScreenConfig.availableProducts.Add(pair.Value);
        }

        foreach (KeyValuePair<string, JSONNode> pair in json["purchaseScreenConfig"]["prefab"]["textAssets"]) {
          result.purchaseScreenConfig.textAssets.Add(pair.Key, pair.Value);
        }

        return result;
      }
    }

    /// <summary>
    /// rep is the representation held by the JsonOption base, so these properties always reflect
    /// whichever representation was last assigned.
    /// </summary>
    private class MonetizationOptionImplementation : JsonOption<MonetizationOptionRepresentation>, IMonetizationOption {

      public MonetizationOptionImplementation(MonetizationOptionRepresentation rep) : base(rep) {}

      public bool CTAButtonVisibilityInPlayerScreen {
        get {
          return rep.CTAButtonVisibilityInPlayerScreen;
        }
      }

      /// <summary>
      /// Served from the learning-path flag, the name this value carries in the JSON.
      /// </summary>
      public bool CTAButtonVisibilityInSonglist {
        get {
          return rep.CTAButtonVisibilityInLearningPath;
        }
      }

      public IntroScreenConfig IntroScreenConfig {
        get {
          return rep.introScreenConfig;
        }
      }

      public PurchaseScreenConfig PurchaseScreenConfig {
        get {
          return rep.purchaseScreenConfig;
        }
      }
    }

    /// <summary>
    /// Used both as the registered remote-config default and as the starting state of the live
    /// option. Fields not set here keep their constructor values, so textAssets stays an empty
    /// dictionary and the intro screen uses controlGroup with the default campaign product.
    /// </summary>
    private static readonly MonetizationOptionImplementation defaultMonetizationOption = new MonetizationOptionImplementation(new MonetizationOptionRepresentation {
      CTAButtonVisibilityInPlayerScreen = false,
      CTAButtonVisibilityInLearningPath = false,
      introScreenConfig = new IntroScreenConfig(),
      source = OptionSource.Default,
      purchaseScreenConfig = new PurchaseScreenConfig {
        assetBundle = "default",
        prefab = "default",
        availableProducts = new List<string> {
          "net.mellevel.fourchordsjustin.oneyearautosubscription.november2017",
          "net.mellevel.fourchordsjustin.onemonthautosubscription.november2017"
        }
      }
    });
    
    public static IMonetizationOption DefaultMonetizationOption {
      get {
        return defaultMonetizationOption;
      }
    }

    /// <summary>
    /// Static initializers run in textual order, so this must stay below defaultMonetizationOption,
    /// whose representation it starts from. The readonly reference never changes; only its
    /// Representation is replaced, so callers holding MonetizationOption see each reload.
    /// </summary>
    private static readonly MonetizationOptionImplementation monetizationOption = new MonetizationOptionImplementation(defaultMonetizationOption.Representation);

    public static IMonetizationOption MonetizationOption {
      get {
        return monetizationOption;
      }
    }

    /* ---------------------- MonetizationOption ---------------------- */



    /* ---------------------- LaunchOption ---------------------- */

    [System.Serializable]
    private class LaunchOptionRepresentation : JsonOptionRepresentation<LaunchOptionRepresentation, UnityJsonSerializer<LaunchOptionRepresentation>> {

      public int scene;

      public string section;
    }

    private class LaunchOptionImplementation : JsonOption<LaunchOptionRepresentation>, ILaunchOption {

      public LaunchOptionImplementation(LaunchOptionRepresentation rep) : base(rep) {}

      public int Scene {
        get {
          return rep.scene;
        }
      }

      public string Section {
        get {
          return rep.section;
        }
      }
    }

    /// <summary>
    /// Serialized with the generic UnityJsonSerializer, unlike the monetization option's
    /// hand-written serializer.
    /// </summary>
    private static readonly LaunchOptionImplementation defaultLaunchOption = new LaunchOptionImplementation(new LaunchOptionRepresentation {
      scene = 1,
      section = "default",
      source = OptionSource.Default
    });

    public static ILaunchOption DefaultLaunchOption {
      get {
        return defaultLaunchOption;
      }
    }

    /// <summary>
    /// Same pattern as the monetization option: declared after its default and updated in place on
    /// each configuration load.
    /// </summary>
    private static readonly LaunchOptionImplementation launchOption = new LaunchOptionImplementation(defaultLaunchOption.Representation);

    public static ILaunchOption LaunchOption {
      get {
        return launchOption;
      }
    }

    /* ---------------------- LaunchOption ---------------------- */



    /* ---------------------- SongbookOption ---------------------- */
    
    [System.Serializable]
    private class SongbookOptionRepresentation : JsonOptionRepresentation<SongbookOptionRepresentation, UnityJsonSerializer<SongbookOptionRepresentation>> {

      public bool enableNewSongTag;

      public bool enableProChordsTag;

      public bool enableColorChordsTag;
    }

    private class SongbookOptionImplementation : JsonOption<SongbookOptionRepresentation>, ISongbookOption {

      public SongbookOptionImplementation(SongbookOptionRepresentation rep) : base(rep) {}

      public bool EnableNewSongTag {
        get {
          return rep.enableNewSongTag;
        }
      }

      public bool EnableProChordsTag {
        get {
          return rep.enableProChordsTag;
        }
      }

      public bool EnableColorChordsTag {
        get {
          return rep.enableColorChordsTag;
        }
      }
    }

    private static readonly SongbookOptionImplementation defaultSongbookOption = new SongbookOptionImplementation(new SongbookOptionRepresentation {
      enableNewSongTag = true,
      enableProChordsTag = true,
      enableColorChordsTag = false,
      source = OptionSource.Default
    });

    public static ISongbookOption DefaultSongbookOption {
      get {
        return defaultSongbookOption;
      }
    }

    private static readonly SongbookOptionImplementation songbookOption = new SongbookOptionImplementation(defaultSongbookOption.Representation);

    public static ISongbookOption SongbookOption {
      get {
        return songbookOption;
      }
    }

    /* ---------------------- SongbookOption ---------------------- */


    public static IEnumerable<IOption> Options {
      // Yields the live instances, not the defaults, in a fixed order: monetization, launch,
      // songbook.
      get {
        yield return MonetizationOption;
        yield return LaunchOption;
        yield return SongbookOption;
      }
    }

    /// <summary>
    /// Evaluated lazily, so each enumeration checks IsExperiment against the representations
    /// current at that moment.
    /// </summary>
    public static IEnumerable<IExperiment> Experiments {
      get {
        if(MonetizationOption.IsExperiment) {
          yield return MonetizationOption.Experiment;
        }

        if (LaunchOption.IsExperiment) {
          yield return LaunchOption.Experiment;
        }

        if (SongbookOption.IsExperiment) {
          yield return SongbookOption.Experiment;
        }
      }
    }

    /// <summary>
    /// If the remoting layer is already past its uninitialized state, initialization runs now;
    /// otherwise it waits for OnStarted.
    /// </summary>
    protected override void OnStart() {
      if (RemotingManager.CurrentState != RemotingManager.State.Uninitialized) {
        InitializeRemoteConfig();
      }
      else {
        RemotingManager.OnStarted += InitializeRemoteConfig;
      }
    }

    private void InitializeRemoteConfig() {
      var remote = RemotingManager.Config;

      // Registered before the first LoadConfiguration so every key has a default value when it is
      // read.
      var remoteConfig = new Dictionary<string, object>() {
        {MonetizationOptionConfigKey, defaultMonetizationOption.Representation.ToJson()},
        {LaunchOptionRemoteConfigKey, defaultLaunchOption.Representation.ToJson()},
        {SongbookOptionRemoteConfigKey, defaultSongbookOption.Representation.ToJson()},
      };

      remote.SetDefaultConfig(remoteConfig);

      LoadConfiguration();

      // After the immediate load above, this reloads all three options whenever the remote config
      // reports a change.
      RemotingManager.Config.OnConfigChanged += LoadConfiguration;

      Log.Message("Default callToActionButton option: " + defaultMonetizationOption.Representation.ToJson());
      Log.Message("Default launch option: " + defaultLaunchOption.Representation.ToJson());
      Log.Message("Default songbook option: " + defaultSongbookOption.Representation.ToJson());
    }


    /// <summary>
    /// For each key, reads the JSON string and its source, parses it with that option's serializer
    /// and assigns the result to the live instance. A Remote source is tagged Remote; any other
    /// source value is tagged Local.
    /// </summary>
    private void LoadConfiguration() {
      Log.Message("Monetization option JSON: " + RemotingManager.Config.GetString(MonetizationOptionConfigKey) + " from source '" + RemotingManager.Config.GetSource(MonetizationOptionConfigKey) + "'");
      monetizationOption.Representation = JsonOptionRepresentation<MonetizationOptionRepresentation, MonetizationOptionSerializer>.FromJson(
        RemotingManager.Config.GetString(MonetizationOptionConfigKey),
        RemotingManager.Config.GetSource(MonetizationOptionConfigKey) == ValueSource.Remote ? OptionSource.Remote : OptionSource.Local
      );

      Log.Message("Launch option JSON: " + RemotingManager.Config.GetString(LaunchOptionRemoteConfigKey) + " from source '" + RemotingManager.Config.GetSource(LaunchOptionRemoteConfigKey) + "'");
      launchOption.Representation = JsonOptionRepresentation<LaunchOptionRepresentation, UnityJsonSerializer<LaunchOptionRepresentation>>.FromJson(
        RemotingManager.Config.GetString(LaunchOptionRemoteConfigKey),
        RemotingManager.Config.GetSource(LaunchOptionRemoteConfigKey) == ValueSource.Remote ? OptionSource.Remote : OptionSource.Local
      );

      Log.Message("Songbook option JSON: " + RemotingManager.Config.GetString(SongbookOptionRemoteConfigKey) + " from source '" + RemotingManager.Config.GetSource(SongbookOptionRemoteConfigKey) + "'");
      songbookOption.Representation = JsonOptionRepresentation<SongbookOptionRepresentation, UnityJsonSerializer<SongbookOptionRepresentation>>.FromJson(
        RemotingManager.Config.GetString(SongbookOptionRemoteConfigKey),
        RemotingManager.Config.GetSource(SongbookOptionRemoteConfigKey) == ValueSource.Remote ? OptionSource.Remote : OptionSource.Local
      );
    }
  }
}
