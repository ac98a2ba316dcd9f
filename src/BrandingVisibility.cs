/*
 * Turns configured GameObjects on or off depending on whether the active code issuer is in the
 * issuers list during the branded period, and on the player's "branded_behaviour_enabled" flag.
 * Enter applies the branded state and Exit applies its inverse. Start, OnEnable and OnDisable call
 * them, and isStarted holds back the first Enter until Start runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BrandingVisibility : MonoBehaviour
{
    [Serializable]
    public class Item
    {
        public GameObject target;
        public bool requireBrandedBehaviour;
    }

    public List<string> issuers;
    [Header("When active issuer")]
    public Item[] show;
    public Item[] hide;

    /// <summary>
    /// Unity calls OnEnable before Start, so this flag stops the first activation from running
    /// Enter twice.
    /// </summary>
    private bool isStarted;

	private bool isShowingBranded;


    private void OnEnable()
    {
        if (isStarted)
            Enter();
    }

    private void OnDisable()
    {
        if (isStarted)
            Exit();
    }

    private void Start()
    {
        isStarted = true;
        Enter();
    }

    public void Enter()
    {
        if (IsCurrentIssuer)
        {
			// Exit checks this so it still reverts the objects if the issuer or the period has
			// changed since Enter.
			isShowingBranded = true;

            bool isBrandedBehaviourEnabled = PlayerProfile.GetBool("branded_behaviour_enabled", false);

            foreach (Item item in show)
            {
                // An item that requires branded behaviour is shown only when the flag is on. For
                // example, require true with the flag off makes it inactive, while require false
                // always makes it active.
                if (item != null && item.target != null)
                    item.target.SetActive(isBrandedBehaviourEnabled || !item.requireBrandedBehaviour);
            }

            foreach (Item item in hide)
            {
                if (item != null && item.target != null)
                    item.target.SetActive(!(isBrandedBehaviourEnabled || !item.requireBrandedBehaviour));
            }
        }
    }

    public void Exit()
    {
		if (IsCurrentIssuer || isShowingBranded)
        {
            bool isBrandedBehaviourEnabled = PlayerProfile.GetBool("branded_behaviour_enabled", false);
			foreach (Item item in show)
			{
				// Exit reads the flag again, so it inverts Enter only if the flag has not changed
				// in between.
				if (item != null && item.target != null)
					item.target.SetActive(!(isBrandedBehaviourEnabled || !item.requireBrandedBehaviour));
			}

			foreach (Item item in hide)
			{
				if (item != null && item.target != null)
					item.target.SetActive(isBrandedBehaviourEnabled || !item.requireBrandedBehaviour);
			}

            isShowingBranded = false;
        }
    }

    /// <summary>
    /// Issuer matching uses List.Contains, which compares strings exactly and is case-sensitive.
    /// </summary>
    private bool IsCurrentIssuer => BrandingManager.IsOnBrandedGuitarCodePeriod && issuers.Contains(GuitarCodeManager.GuitarCodeIssuer);
}
