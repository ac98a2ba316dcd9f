namespace Peldevio.Config {
  public interface ISerializer<T> {
    string Serialize(object source);

    T Deserialize(string data);
  }
}
