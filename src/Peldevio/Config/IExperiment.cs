namespace Peldevio.Config {
  public interface IExperiment {
    string Id { get; }

    string Group { get; }
  }
}
