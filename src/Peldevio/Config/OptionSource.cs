namespace Peldevio.Config {
  public enum OptionSource {
    Default,
    Local,
    Remote
  }
}
