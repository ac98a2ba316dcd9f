/*
 * Declares a View subclass that adds no members; all its behaviour comes from View.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace Peldevio
{
    public class OnboardingFlowView : View
    {
    }
}
