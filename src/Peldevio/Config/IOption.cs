using System;

namespace Peldevio.Config {
  public interface IOption {
    Action<IOption> OnOptionChanged { get; set; }

    IExperiment Experiment { get; }

    OptionSource Source { get; }

    bool IsExperiment { get; }
  }
}
