using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Peldevio.Remoting.Core;

namespace Peldevio
{
    public class OnboardingFlowView : View
    {
    }
}
