// Stand-in for the Fingers gesture library: recognizers hold their state; no touches arrive here.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
    public enum GestureRecognizerState { Possible, Began, Executing, Ended, EndPending, Failed }

    public class GestureRecognizer
    {
        readonly List<GestureRecognizer> requiredToFail = new List<GestureRecognizer>();

        public GestureRecognizerState State { get; protected set; } = GestureRecognizerState.Possible;
        public float DeltaX { get; protected set; }
        public float DeltaY { get; protected set; }

        public bool AddRequiredGestureRecognizerToFail(GestureRecognizer gesture)
        {
            if (gesture == null || gesture == this || requiredToFail.Contains(gesture)) return false;
            requiredToFail.Add(gesture);
            return true;
        }
    }

    public class GestureRecognizerComponentScriptBase : MonoBehaviour
    {
        public GestureRecognizer GestureBase { get; protected set; } = new GestureRecognizer();
    }

    public class FingersScript : MonoBehaviour
    {
        static FingersScript instance;

        public List<GameObject> PassThroughObjects = new List<GameObject>();

        public static FingersScript Instance
        {
            get
            {
                if (instance == null) instance = new GameObject("FingersScript").AddComponent<FingersScript>();
                return instance;
            }
        }

        void Awake() { if (instance == null) instance = this; }
    }
}
