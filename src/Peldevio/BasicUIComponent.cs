/*
 * Concrete UI base that adds nothing beyond BasicBehaviour's pause hooks.
 */
namespace Peldevio {
  public class BasicUIComponent : BasicBehaviour {
  }
}
