/*
 * Holds the overlay's layout references and exposes them read-only: the containers for the four
 * panels, the title, the back, close and play buttons, and the loading indicator.
 * ActivityPerformerController reparents panels into the containers, wires the buttons and toggles
 * their visibility.
 */
using Peldevio;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovel
{
    public class ActivityPerformerOverlay : View
    {
        [Header("Layout")]
        [SerializeField]
        private GameObject configurationContainer;

        [SerializeField]
        private GameObject lockedContainer;

        /// <summary>
        /// The controller only uses these two containers as reparenting targets, while it also
        /// switches the two GameObject containers on and off.
        /// </summary>
        [SerializeField]
        private RectTransform resultContainer;

        [SerializeField]
        private RectTransform instructionsContainer;
        
        [SerializeField]
        private Text title;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Button playButton;

        [SerializeField]
        private GameObject loadingIndicator;
        
        public GameObject ConfigurationContainer { get { return configurationContainer; } }

        public GameObject LockedContainer { get { return lockedContainer; } }

        public RectTransform ResultContainer { get { return resultContainer; } }

        public RectTransform InstructionsContainer { get { return instructionsContainer; } }

        public Text Title { get { return title; } }

        public Button BackButton { get { return backButton; } }

        public Button CloseButton { get { return closeButton; } }

        public Button PlayButton { get { return playButton; } }

        public GameObject LoadingIndicator { get { return loadingIndicator; } }
    }
}
