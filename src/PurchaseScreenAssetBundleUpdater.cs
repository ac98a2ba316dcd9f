/*
 * Waits for the purchasing manager to report Online, then asks the controller to load the
 * remote-config bundles. If the manager is not online yet, it subscribes to state changes and
 * unsubscribes once loading starts.
 */
using Peldevio;
using Peldevio.Monetization;
using UnityEngine.Events;

public class PurchaseScreenAssetBundleUpdater : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// The delegate is kept in a field so RemoveListener gets the same instance that AddListener
    /// received.
    /// </summary>
    private UnityAction<PurchasingState> PurchasingStateChanged;

    public PurchaseScreenController controller;

    private void Start()
    {
        if (PurchasingManager.Instance == null || PurchasingManager.Instance.CurrentState != PurchasingState.Online)
        {
            PurchasingStateChanged = LoadAssetBundle;
            PurchasingManager.OnStateChanged.AddListener(PurchasingStateChanged);
        }
        else
        {
            LoadAssetBundle(PurchasingManager.Instance.CurrentState);
        }
    }

    internal void LoadAssetBundle(PurchasingState state)
    {
        if (state == PurchasingState.Online)
        {
            controller.LoadRemoteConfigBundles();
            PurchasingManager.OnStateChanged.RemoveListener(PurchasingStateChanged);
        }
    }
}
