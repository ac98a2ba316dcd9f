/// <summary>
/// Mutable box around one value, letting callers share and update it by reference.
/// </summary>
public class Holder<T> {
    public T value;

    public Holder() {

    }

    public Holder(T value) {
        this.value = value;
    }
}
