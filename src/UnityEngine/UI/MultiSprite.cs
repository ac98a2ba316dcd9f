/*
 * Shows one of several sprites on an Image, chosen by an index; setting Value swaps the sprite at
 * once, and Start applies the serialized index so the inspector value shows on load.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{ 
    public class MultiSprite : MonoBehaviour
    {
        public Image image;
        public Sprite[] sprites;
        
        public int Value
        {
            set
            {
                SetCurrent(value);
                this.value = value;
            }
            get
            {
                return value;
            }
        }

        /// <summary>
        /// Indexes sprites directly, so current must be from 0 to sprites.Length - 1; the Value
        /// setter calls this before storing, so an index out of range throws and leaves the old
        /// value in place.
        /// </summary>
        private void SetCurrent(int current)
        {
            image.sprite = sprites[current];
        }

        [SerializeField]
        private int value;

        void Start()
        {
            SetCurrent(value);
        }
    }
}
