/*
 * Base for intro screens: it binds to an IntroModel once and forwards purchase-screen and dismiss
 * requests to it.
 */
using UnityEngine;

public class IntroScreen : MonoBehaviour, IIntroScreen
{
    private IntroModel model;

    public IntroModel Model
	{
		get
		{
            return model;
		}
	} 

    /// <summary>
    /// Returns true only on the first call; later calls keep the model from the first call.
    /// </summary>
    public bool Initialize(IntroModel introModel)
	{
        bool initialized = false;

		if (model == null)
        {
			model = introModel;
			initialized = true;
		}

		return initialized;
	}

    public void OpenPurchaseScreen(PurchaseWindowContext context)
	{
		model.OpenPurchaseScreen(context);
	}

    public void UserDismiss()
    {
        model.UserDismissed();
    }
}
