namespace Peldevio.Config {
  public interface IOptionRepresentation {
    IExperiment Experiment { get; }

    OptionSource Source { get; }
  }
}
