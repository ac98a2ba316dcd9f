/*
 * Serializable experiment record; JsonUtility fills its public id and group fields, which
 * IExperiment exposes read-only.
 */
using System;
using UnityEngine;

namespace Peldevio.Config {
  [Serializable]
  public class Experiment : IExperiment {

    // MARK: IExperiment
    public string Id {
      get { return this.id; }
    }

    public string Group {
      get { return this.group; }
    }

    // MARK: Property Implementation
    public string id;
    public string group;

    public Experiment() {

    }
  }
}
