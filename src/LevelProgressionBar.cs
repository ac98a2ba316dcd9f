using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates the player progression bar graphics at runtime, ssetting up texts, tiers and the bar itself
/// </summary>
public class LevelProgressionBar : MonoBehaviour {
    /// <summary>
    /// PlayerLevelManager that holds the tiers configuration and details
    /// </summary>
    public PlayerLevelManager playerLevelManager;
    /// <summary>
    /// Reference to the text holder for the tier names (used to create them at runtime)
    /// </summary>
    public Transform playerProgressionTierNames;
    /// <summary>
    /// Reference to the text holder for the tier levels (used to create them at runtime)
    /// </summary>
    public Transform playerProgressionTierLevels;
    /// <summary>
    /// Reference to the player progression bar component
    /// </summary>
    public Image playerProgressionBar;

    /// <summary>
    /// Tier name prefab to be instantiated at runtime
    /// </summary>
    public GameObject playerProgressionTierNamePrefab;
    /// <summary>
    /// Tier level prefab to be instantiated at runtime
    /// </summary>
    public GameObject playerProgressionTierLevelPrefab;
    /// <summary>
    /// Fill step for each tier
    /// </summary>
    private float fillStep;
    /// <summary>
    /// Reference to all tier name texts (for easier update later on)
    /// </summary>
    private Text[] tierTexts;
    /// <summary>
    /// Reference to all tier level texts (for easier update later on)
    /// </summary>
    private Text[] tierLevels;
    /// <summary>
    /// Flags wether the progression bar has been built
    /// </summary>
    private bool built;

    void OnEnable () {
        if (built) {
            UpdatePlayerProgressionBar ();
        }
    }

    private void Start () {
        BuildPlayerProgressionBar ();
        built = true;
        UpdatePlayerProgressionBar ();
    }

    public void OpenInfo () {
        OverlayController.Instance.ShowOverlay (OverlayType.Standard, "unlock_fretboards_popup", string.Empty, "You can level up by playing songs. Unlock new fretboards by reaching new tiers.", string.Empty, "OK", string.Empty, false, null, null, null, () => {
            OverlayController.Instance.Dismiss ();
        }, null, null, null, null);
    }

    /// <summary>
    /// Creates and builds the progression bar to initial state
    /// </summary>
    private void BuildPlayerProgressionBar () {
        tierLevels = new Text[playerLevelManager.playerTiers.Length];
        tierTexts = new Text[playerLevelManager.playerTiers.Length];
        for (int i = 0; i < playerLevelManager.playerTiers.Length; i++) {
            // Create tier names
            var tier = Instantiate (playerProgressionTierNamePrefab);
            var text = tier.GetComponent<Text>();
            text.text = playerLevelManager.playerTiers[i].tierTitle;
            tier.transform.SetParent (playerProgressionTierNames);
            tier.transform.localScale = Vector3.one;
            tier.transform.SetAsFirstSibling();

            // Create tier levels
            var level = Instantiate (playerProgressionTierLevelPrefab);
            tierTexts[i] = text;
            var levelText = level.GetComponent<Text>();
            levelText.text = playerLevelManager.playerTiers[i].requiredLevelToAchieve.ToString ();
            level.transform.SetParent (playerProgressionTierLevels);
            level.transform.localScale = Vector3.one;
            level.transform.SetAsFirstSibling();
            tierLevels[i] = levelText;
        }
        built = true;
    }

    /// <summary>
    /// Updates the progression bar with the current player level and reached tiers
    /// </summary>
    private void UpdatePlayerProgressionBar () {
        var tierAmount = playerLevelManager.playerTiers.Length;
        fillStep = 1f / tierAmount;
        var currentLevel = GuitarDiaryManager.Instance().GetPlayerLevel();
        var fillValue = 0f;
        var reachedTier = false;
        PlayerLevelManager.PlayerLevelTier previousTier = null;
        // Calculate new fill step for the given level
        for (int i = 0; i < playerLevelManager.playerTiers.Length; i++) {
            // Check if we have already found a tier, avoids redundant calculations
            if (!reachedTier) {
                if (currentLevel >= playerLevelManager.playerTiers[i].requiredLevelToAchieve) {
                    fillValue += fillStep;
                    tierLevels[i].color = Color.white;
                    tierTexts[i].color = Color.white;
                } else {
                    // Check if there's a previous tier
                    if (previousTier != null) {
                        fillValue += fillStep * (((float) (currentLevel - previousTier.requiredLevelToAchieve)) / ((playerLevelManager.playerTiers[i].requiredLevelToAchieve - previousTier.requiredLevelToAchieve)));
                        reachedTier = true;
                    } else {
                        fillValue += fillStep * (((float) currentLevel) / (playerLevelManager.playerTiers[i].requiredLevelToAchieve));
                        reachedTier = true;
                    }
                }
                previousTier = playerLevelManager.playerTiers[i];
            }
        }
        playerProgressionBar.fillAmount = fillValue;
    }
}
