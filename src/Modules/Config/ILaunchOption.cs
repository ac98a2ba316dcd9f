using Peldevio.Config;

namespace Modules.Config {
  public interface ILaunchOption : IOption {
    int Scene { get; }

    string Section { get; }
  }
}
