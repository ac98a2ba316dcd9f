/*
 * Wraps a JSON option representation as an IOption, passing through its experiment and source, and
 * calls OnOptionChanged when the representation is replaced.
 */
using System;

namespace Peldevio.Config {
  public class JsonOption<T> : IOption where T : class, IOptionRepresentation {

    // MARK: IOption
    public Action<IOption> OnOptionChanged {
      get; set;
    }

    public IExperiment Experiment {
      get { return this.rep.Experiment; }
    }

    public OptionSource Source {
      get { return this.rep.Source; }
    }

    public bool IsExperiment {
      get {
        // True only when there is a non-null experiment whose Id is non-empty.
        return this.rep.Experiment != null && !string.IsNullOrEmpty(this.rep.Experiment.Id);
      }
    }

    // MARK: Property Implementation
    protected T rep;

    public T Representation {
      get
      {
        return this.rep;
      }
      set {
        // Compared by reference, so assigning the same instance does not notify even if its
        // contents changed.
        if (value != rep) {
          this.rep = value;
          if (this.OnOptionChanged != null) {
            this.OnOptionChanged(this);
          }
        }
      }
    }

    // MARK: Method Implementation
    public JsonOption(T rep) {
      this.rep = rep;
    }

    public override string ToString() {
      // Options without an experiment print "None" in place of the id:group pair.
      return string.Format("{0}: source: {1}, experiment: {2}", this.GetType(), this.Source.ToString(), this.IsExperiment ? (this.Experiment.Id + ":" + this.Experiment.Group) : "None");
    }
  }
}
