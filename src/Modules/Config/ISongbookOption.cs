using Peldevio.Config;

namespace Modules.Config {
  public interface ISongbookOption : IOption {
    bool EnableNewSongTag { get; }

    bool EnableProChordsTag { get; }

    bool EnableColorChordsTag { get; }
  }
}
