/*
 * Holds a scene's exit, back and quit pad buttons and exposes them through a lazily found
 * singleton. On Android TV, Start deactivates the children of all three buttons. SetHomeButtonKey
 * rebinds the back button and remembers its previous key, so SetPrevHomeButtonKey can restore it.
 */
using UnityEngine;

namespace com.fenbenix.td.gui
{
    public class BackButtonsController : MonoBehaviour
    {
        public PadControllerClick _exitButton;
        public PadControllerClick _backButton;
        public PadControllerClick _quitButton;
        static BackButtonsController _instance;
        ControllerButtons _backButtonPrev = ControllerButtons.NONE;

        /// <summary>
        /// Checks only the cached field and never searches, so it stays false until Instance has
        /// found the controller.
        /// </summary>
        public static bool Exists
        {
            get { return _instance != null; }
        }

        public void Start()
        {
            if (AndroidUtils.IsTvMode())
            {
                NGUITools.SetAllChildrenActive(_exitButton.gameObject.transform, false);
                NGUITools.SetAllChildrenActive(_backButton.gameObject.transform, false);
                NGUITools.SetAllChildrenActive(_quitButton.gameObject.transform, false);
            }
        }

        public static BackButtonsController Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The scene is searched on access while nothing is cached; a found controller
                    // is cached, and otherwise null is returned and the search repeats next time.
                    var tmpInstance = GameObject.FindObjectOfType(typeof(BackButtonsController)) as BackButtonsController;
                    if (tmpInstance != null)
                    {
                        _instance = (BackButtonsController)tmpInstance.GetComponent(typeof(BackButtonsController));
                    }
                }
                return _instance;
            }
        }

        public void SetHomeButtonKey(ControllerButtons key)
        {
            // Setting the current key again leaves the remembered key unchanged. Example: B then X
            // stores B, and SetPrevHomeButtonKey sets B and stores X, so repeated calls toggle
            // between the two.
            if (_backButton.Key != key)
            {
                _backButtonPrev = _backButton.Key;
                _backButton.Key = key;
            }
        }

        public void SetPrevHomeButtonKey()
        {
            // _backButtonPrev starts as NONE, so calling this before any change binds the back
            // button to NONE.
            SetHomeButtonKey(_backButtonPrev);
        }
    }
}
