/*
 * Gives the preview image of the reward unlocked at a player tier.
 */
using UnityEngine;

public interface IRewardManager
{
    Sprite GetRewardPreviewImage(int tier);
}
