/*
 * As a state behaviour, turns on the show list and turns off the hide list on Enter, then forces
 * the reverse on Exit, whatever each object's state was before entering.
 */
using UnityEngine;
using UnityEngine.Events;

public class VisibilityController : StateBehaviour
{
  [Header("When active")] public GameObject[] show;
  public GameObject[] hide;

  public override void Enter()
  {
    foreach (var go in show) go.SetActive(true);
    foreach (var go in hide) go.SetActive(false);
  }

  public override void Exit()
  {
    foreach (var go in show) go.SetActive(false);
    foreach (var go in hide) go.SetActive(true);
  }
}
