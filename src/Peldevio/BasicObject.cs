/*
 * Plain base class with only an empty parameterless constructor.
 */
namespace Peldevio {
  public class BasicObject {
    public BasicObject () {

    }
  }
}
