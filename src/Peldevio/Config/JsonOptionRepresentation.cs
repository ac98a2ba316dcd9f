/*
 * Base for option data that round-trips through JSON. T is the concrete subclass, and P is the
 * serializer type, created fresh for each ToJson or FromJson call. The source field is excluded
 * from serialization, so FromJson sets it on the result after deserializing. UnityJsonSerializer
 * supplies Unity's JsonUtility as that serializer.
 */
using System;
using UnityEngine;

namespace Peldevio.Config {
  [Serializable]
  public class JsonOptionRepresentation<T, P> : IOptionRepresentation where T : JsonOptionRepresentation<T, P> where P : ISerializer<T>, new() {

    // MARK: IOptionRepresentation
    public IExperiment Experiment {
      get { return this.experiment;  }
    }

    public OptionSource Source {
      get { return this.source; }
    }

    // MARK: Property Implementation
    public Experiment experiment;
    [NonSerialized]
    public OptionSource source;

    // MARK: Method Implementation
    public JsonOptionRepresentation() {

    }

    public string ToJson() {
      ISerializer<T> s = new P();
      return s.Serialize(this);
    }

    public static T FromJson(string json, OptionSource source) {
      ISerializer<T> d = new P();
      var result = d.Deserialize(json);
      // Needed because source is NonSerialized and never comes from the JSON.
      result.source = source;
      return result;
    }
  }

  public class UnityJsonSerializer<T> : ISerializer<T> {
    public string Serialize(object source) {
      return JsonUtility.ToJson(source);
    }

    public T Deserialize(string data) {
      return JsonUtility.FromJson<T>(data);
    }
  }
}
