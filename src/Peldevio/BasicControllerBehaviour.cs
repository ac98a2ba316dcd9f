/*
 * Abstract View subtype that adds no members, giving controllers a shared base.
 */
namespace Peldevio {
    public abstract class BasicControllerBehaviour : View {
    }
}
