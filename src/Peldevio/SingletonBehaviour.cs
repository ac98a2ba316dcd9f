/*
 * Per-type singleton base: the first instance to awake becomes Instance and gets OnAwake, and
 * later ones destroy their GameObject. Start moves the survivor to the scene root, because
 * DontDestroyOnLoad only applies to root objects, and then calls OnStart.
 */
using UnityEngine;

namespace Peldevio {
  // T must set itself as the base type when used
  public class SingletonBehaviour<T> : BasicBehaviour where T : SingletonBehaviour<T> {
    private static T instance;
    public static T Instance {
      get { return instance; }
    }

    void Awake() {
      if (instance == null) {
        instance = this as T;
        this.OnAwake();
      } else {
        Destroy(this.gameObject);
      }
    }

    void Start() {
      if (this.gameObject.transform.parent != null) {
        this.gameObject.transform.SetParent (null);
      }
      DontDestroyOnLoad (this.gameObject);

      this.OnStart();
    }

    protected virtual void OnAwake() {

    }

    protected virtual void OnStart() {
      
    }
  }
}
