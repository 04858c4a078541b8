/*
 * Runs a login-name entry dialog that builds the name from raw key events, cleans each keystroke
 * into an allowed form, and checks length and characters to toggle the accept button and hint
 * text. Awake loads limits and character sets from preferences before any input arrives. Each
 * frame Update compares the text with the last rendered value and revalidates on change. A passing
 * check only starts a delayed coroutine. Accepting sends the name to the profile manager, and a
 * reply with no message raises Confirm and destroys the dialog.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Text;

public class LoginDialogController : MonoBehaviour {
    public UIButtonController acceptButton;
    public UISprite lightbulbSprite;
    public UILabel inputLabel;
    public UILabel hintLabel;
    public event EventHandler Confirm;

    public float requestDelay = 1.0f;
    /// <summary>
    /// True only while a delayed check coroutine is pending, so Validating knows it must stop it
    /// before starting another.
    /// </summary>
    private bool _severValidating = false;

    /// <summary>
    /// These defaults are all replaced in Awake from preferences.
    /// </summary>
    private int _minLength = 4;
    private int _maxLength = 30;
    private string _validChars = string.Empty;
    private string _specialChars = " _-";
    private string _otherChars = "1234567890";
    private string _latinChars = "abcdefgijklmnopqrstuvwxyz";
    private string _cyrillicChars = "абвгдеёжзийклмопрстуфхцчшщьъэюя";

    private string _hintText = string.Empty;
    private string inputText = string.Empty;
    /// <summary>
    /// Starts null so the first Update always differs from inputText and renders and validates
    /// once.
    /// </summary>
    private string _prevText = null;
    /// <summary>
    /// Set while a save is in flight; OnGUI ignores keys until a save reply clears it.
    /// </summary>
    private bool _setLoginNow = false;

    private com.fenbenix.td.transaction.ITransaction _currentCheckTransaction = null;

    void Awake() {
        acceptButton.Click += HandleAcceptButtonClick;

        _minLength = GlobalPreferences.Instance.GetValue("loginMinLength").ToInt();
        _maxLength = GlobalPreferences.Instance.GetValue("loginMaxLength").ToInt();
        _specialChars = GlobalPreferences.Instance.GetValue("loginSpecialValidChars").ToString();
        _otherChars = GlobalPreferences.Instance.GetValue("loginOtherValidChars").ToString();
        _latinChars = GlobalPreferences.Instance.GetValue("loginLatinValidChars").ToString();
        _cyrillicChars = GlobalPreferences.Instance.GetValue("loginCyrillicValidChars").ToString();
        
        // Union of all sets; membership tests lower-case the character first, so these sets should
        // be lower-case.
        _validChars = _specialChars + _otherChars + _latinChars + _cyrillicChars;
    }

    void HandleAcceptButtonClick(object sender, EventArgs e) {
        // The button is shown only by SetValid(true), so this ignores clicks arriving while the
        // name is invalid.
        if (acceptButton.IsVisible) {
            SetLoginName(inputText.Trim());
        }
    }

    void Start() {
        // An empty source returns at once, so this just starts the text empty.
        inputText = MakeValidLogin(true, string.Empty);
    }

    public void ExitButtonHandler() {
        MessageBoxManager.Instance.Show(
            Localization.instance.Get("#EXIT_TITLE"),
            Localization.instance.Get("#EXIT_MESSAGE"),
            Localization.instance.Get("#CANCEL"),
            null,
            Localization.instance.Get("#EXIT"),
            DialogExitHandler,
            false);
    }

    private void DialogExitHandler(object sender, ResultEventArgs e) {
        // Quits only when the reported result is the name "ButtonRight"; message boxes report the
        // clicked button's GameObject name.
        if (e.ClikedButton == "ButtonRight") {
            LevelManager.Instance.Quit();
        }
    }

    void Update() {
        if (_prevText != inputText) {
            // The trailing bar is a fake caret drawn after the text.
            inputLabel.text = inputText + "|";
            _prevText = inputText;
			Validating (requestDelay, inputText);
        }
    }
    
    /// <summary>
    /// Typing mode truncates first and trims only leading spaces, so a space can be typed before
    /// the next word; init mode trims both ends and truncates last.
    /// </summary>
    string MakeValidLogin(bool init, string source) {
        if (string.IsNullOrEmpty(source))
            return string.Empty;
        
        if (!init && source.Length > _maxLength)
            source = source.Substring(0, _maxLength);

        source = RemoveInvalidChars(source);
        if (init)
            source = source.Trim();
        else
            source = source.TrimStart(new char[] { ' ' });
        source = RemoveRepeatSpecialChars(source);
        source = RemoveLangChars(source);
        
        if (init && source.Length > _maxLength)
            source = source.Substring(0, _maxLength);

        return source;
    }

    string RemoveInvalidChars(string source) {
        if (source.Length == 0)
            return source;

        StringBuilder result = new StringBuilder();
        
        foreach (char c in source) {
            if (_validChars.Contains(char.ToLower(c)))
                result.Append(c);
        }
        
        return result.ToString();
    }

    string RemoveRepeatSpecialChars(string source) {
        if (source.Length == 0)
            return source;

        StringBuilder result = new StringBuilder();
        
        char prevC = Convert.ToChar(0);
        foreach (char c in source) {
            // Collapses runs of the same special character, e.g. "a__b" becomes "a_b", while
            // "a_-b" is kept because the two differ.
            if (_specialChars.Contains(c)) {
                if (c != prevC)
                    result.Append(c);
            } else
                result.Append(c);
            // Updated for every character, so "_a_" keeps both underscores.
            prevC = c;
        }
        
        return result.ToString();
    }
    
    string RemoveLangChars(string source) {
        if (source.Length == 0)
            return source;

        string removeLang = null;
        
        // The first character found in either letter set decides the script; latin is tested
        // first, so a character in both counts as latin.
        foreach (char c in source) {
            if (_latinChars.Contains(char.ToLower(c))) {
                removeLang = _cyrillicChars;
                break;
            } else if (_cyrillicChars.Contains(char.ToLower(c))) {
                removeLang = _latinChars;
                break;
            }
        }

        if (!string.IsNullOrEmpty(removeLang)) {
            StringBuilder result = new StringBuilder();
            
            foreach (char c in source) {
                // Removes letters of the other script, e.g. "abвг" becomes "ab"; characters in
                // neither set stay.
                if (!removeLang.Contains(char.ToLower(c)))
                    result.Append(c);
            }
            
            source = result.ToString();
        }
        
        return source;
    }
    
    void OnGUI() {
        if (_setLoginNow)
            return;

        Event currentEvent = Event.current;
        
        if (currentEvent.isKey && currentEvent.type == EventType.KeyDown) {
            // Return is swallowed; the name is accepted only through the button.
            if (currentEvent.keyCode == KeyCode.Return) {
				return;
            }
            else if (currentEvent.keyCode == KeyCode.Backspace || currentEvent.keyCode == KeyCode.Delete) {
                // Deletion edits the raw text directly, without another pass through
                // MakeValidLogin.
                if (inputText.Length > 0)
                    inputText = inputText.Substring(0, inputText.Length - 1);
                return;
            }
            
            // Every other key appends its character, which is then kept only if it is in the valid
            // set.
            inputText = MakeValidLogin(false, inputText + currentEvent.character);
        }
    }
    
    void Validating(float delay, string login) {
		login = login.Trim();
        if (_severValidating) {
            _severValidating = false;
            // Cancels the pending delayed check so only the latest text is checked.
            StopAllCoroutines();
        }
        
        if (login.Length == 0) {
            _hintText = Localization.instance.Get("#LOGIN_EMPTY_ERROR");
            SetValid(false);
            return;
        }

        // Checks run in order and the first failure sets the hint and hides the button.
        if (login.Length < _minLength) {
            _hintText = Localization.instance.Get("#LOGIN_MIN_LENGTH_ERROR");
            SetValid(false);
            return;
        }

        if (login.Length > _maxLength) {
            _hintText = Localization.instance.Get("#LOGIN_MAX_LENGTH_ERROR");
            SetValid(false);
            return;
        }
        
        foreach (char character in login) {
            if (!_validChars.Contains(char.ToLower(character))) {
                _hintText = Localization.instance.Get("#LOGIN_INVALID_CHAR_ERROR");
                SetValid(false);
                return;
            }
        }

        // The passing path leaves the hint and button as they were and only starts the delayed
        // coroutine.
        _severValidating = true;
        StartCoroutine(ServerValidating(delay, login));
    }
    
    IEnumerator ServerValidating(float delay, string login) {
        try {
            yield return new WaitForSeconds(delay);
        } finally {
            // Runs once the wait ends or the iterator is disposed, clearing any stored check
            // transaction.
            if (_currentCheckTransaction != null)
                _currentCheckTransaction = null;
        }
    }
    
    void SetLoginName(string login) {
        _setLoginNow = true;
        
        _hintText = Localization.instance.Get("#LOGIN_SAVING");
        SetValid(true);

        GUIUtils.LockUICamera(true);
        // The camera lock blocks other UI until the reply; SetPlayerName_Done releases it.
        ProfileManager.Instance.SetPlayerName(login).Done += SetPlayerName_Done;
    }
    
    void SetPlayerName_Done(com.fenbenix.td.transaction.ITransaction sender) {
        GUIUtils.LockUICamera(false);
        if (sender.Error != null)
            return;
        
        // A non-empty return is used as a localization key for the error hint; empty means the
        // name was accepted.
        string result = (sender.GetResult() as com.fenbenix.td.transaction.ReturnActionResult).Return;
        if (!String.IsNullOrEmpty(result)) {
            _setLoginNow = false;
            _hintText = Localization.instance.Get(result);
            SetValid(false);
        } else {
            SetValid(true);
            Close();
        }
    }
    
    /// <summary>
    /// Shows whatever _hintText holds, so callers set it first.
    /// </summary>
    private void SetValid(bool valid) {
        acceptButton.IsVisible = valid;
        lightbulbSprite.spriteName = (valid ? "Nikname_screen_green" : "Nikname_screen_red");
        hintLabel.text = _hintText;
    }
    
    void Close() {
        // Unsubscribes before destroying so the button cannot call back into a destroyed dialog.
        acceptButton.Click -= HandleAcceptButtonClick;
        if (Confirm != null)
            Confirm(this, EventArgs.Empty);
        Destroy(gameObject);
    }

}
