/*
 * Declares a View subclass that adds no members; all its behaviour comes from View.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace Peldevio
{
  public class NetflixView : View
  {
  }
}
