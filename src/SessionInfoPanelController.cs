/*
 * Animates the in-game gold and lives counters. The GameManager modifier-field event sets target
 * values, and each Update moves the displayed values toward those targets. While a value changes,
 * the label scale pops up and then eases back, with an FX sprite shown while the label is
 * enlarged. A Start or Reset event zeroes both counters, unless a Pause came first; then that one
 * Start or Reset only clears the pause flag. Subscriptions are made in Awake and removed in
 * OnDestroy while the GameManager still exists.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

public class SessionInfoPanelController : Mediator
{
    private UILabel _goldLabel;
    private UILabel _livesLabel;
    private UISprite _goldFX;
    private UISprite _liveFX;
    
    /// <summary>
    /// Displayed values are kept as floats so they can move by fractions per frame; the labels show
    /// them truncated to int.
    /// </summary>
    private float _oldValueGold;
    private float _oldValueLive;
    private int _newValueGold;
    private int _newValueLive;
    
    /// <summary>
    /// Label scale multipliers; 1 means at rest, which also turns the FX sprite off.
    /// </summary>
    private float _scaleFactorGold;
    private float _scaleFactorLive;
    
    private float _baseSizeGold;
    private float _baseSizeLive;

    private GameStates gs;
    
    void OnDestroy()
    {
        if (GameManager.Exists)
        {
            GameManager.Instance.onStateChanged -= UpdateState;
            GameManager.Instance.onModFieldValueChanged -= ModFieldValueHasChanged;
        }
    }
    
    /// <summary>
    /// Set by Pause and consumed by the next Start or Reset, which then keeps the counters.
    /// </summary>
    bool _resetsPause = false;
    
    public override void Awake()
    {
        base.Awake();
        _resetsPause = false;
        _goldLabel = SearchForGameObject(info.transform,"PrimesLabel").GetComponent<UILabel>();
        _livesLabel = SearchForGameObject(info.transform,"LivesLabel").GetComponent<UILabel>();
        _goldFX = SearchForGameObject(info.transform,"PrimeFX").GetComponent<UISprite>();
        _liveFX = SearchForGameObject(info.transform,"LiveFX").GetComponent<UISprite>();
        
        _oldValueLive = 0;
        _oldValueGold = 0;
        
        _newValueLive = 0;
        _newValueGold = 0;
        
        _scaleFactorGold = 1;
        _scaleFactorLive = 1;
        
        // Rest scales that the pop animation multiplies; Start reads them again after base.Start.
        _baseSizeGold = _goldLabel.transform.localScale.x;
        _baseSizeLive = _livesLabel.transform.localScale.x;

        GameManager.Instance.onModFieldValueChanged += ModFieldValueHasChanged;
        GameManager.Instance.onStateChanged += UpdateState;
    }

    public override void Start()
    {
        base.Start();
        _baseSizeGold = _goldLabel.transform.localScale.x;
        _baseSizeLive = _livesLabel.transform.localScale.x;
    }
    
    private void ModFieldValueHasChanged(object sender, System.EventArgs e) {
        ModifierField field = ((ModifierFieldChangeEventArgs)e).field;
        if (null != field) {
            // Only Gold and Lives fields are used, cast to int as the new targets; other field
            // types are ignored.
            if (null != _goldLabel && field.modType == ModifierFieldTypes.Gold) {
               _newValueGold = (int)field.modValue;
            } 
            if (null != _livesLabel && field.modType == ModifierFieldTypes.Lives) {
               _newValueLive = (int)field.modValue;
            }
        }
    }

    public override void Update()
    {
        bool anyChangesNow = (_oldValueLive != _newValueLive || _oldValueGold != _newValueGold );
        
        float speed = 30;
        // Lives move at a flat 30 per second and are clamped so they never pass the target.
        if (_oldValueLive < _newValueLive || _oldValueLive > _newValueLive) {
            if (anyChangesNow) {
				if (_oldValueLive < _newValueLive) {
					_oldValueLive += Time.deltaTime * speed;
					if (_oldValueLive > _newValueLive) { _oldValueLive = _newValueLive; }
				}
				if (_oldValueLive > _newValueLive) {
					_oldValueLive -= Time.deltaTime * speed;
					if (_oldValueLive < _newValueLive) { _oldValueLive = _newValueLive; }
				}
				
				// The first frame of a change jumps the scale from rest to 1.5. While the value
				// keeps changing, the scale gains 2 per second here and loses 1.5 below, a net 0.5
				// per second, until it reaches 2.
				if(_scaleFactorLive == 1) {
				    _scaleFactorLive = 1.5f;
				} 
				if (_scaleFactorLive < 2) {
				    _scaleFactorLive += Time.deltaTime * 2;
				}
				
				LiveSet = ((int)_oldValueLive).ToString();
			}
        }

        if (_oldValueGold < _newValueGold || _oldValueGold > _newValueGold) {
            if (anyChangesNow) {
				if (_oldValueGold < _newValueGold) {
					// Gold speed grows with the remaining gap. Going from 0 to 100 with a 0.02 s
					// frame first moves 0.02 × (30 + 100) = 2.6, so large changes catch up quickly
					// and slow down as they close in.
					_oldValueGold += Time.deltaTime * (speed + (_newValueGold - _oldValueGold));
					if (_oldValueGold > _newValueGold) { _oldValueGold = _newValueGold; }
				}
				if (_oldValueGold > _newValueGold) {
					_oldValueGold -= Time.deltaTime * (speed + (_oldValueGold - _newValueGold));
					if (_oldValueGold < _newValueGold) { _oldValueGold = _newValueGold; }
				}
				
				if(_scaleFactorGold == 1) {
				    _scaleFactorGold = 1.5f;
				}
				if (_scaleFactorGold < 2) {
				    _scaleFactorGold += Time.deltaTime * 2;
				}
				
				GoldSet = ((int)_oldValueGold).ToString();
			}
        }
        
        // Once changes stop, the scale shrinks by 1.5 per second, e.g. from 2 to 1 in about 0.67
        // s. Clamping to exactly 1 lets the checks below switch the FX sprite off.
        if (_scaleFactorGold > 1) {
            _scaleFactorGold -= Time.deltaTime * 1.5f;
            
            if (_scaleFactorGold < 1) { _scaleFactorGold = 1; }
            
            GoldSizeSet = _baseSizeGold * _scaleFactorGold;
            if (!_goldFX.enabled) {
                _goldFX.enabled = true;
            }
        }
        
        if (_scaleFactorLive > 1) {
            _scaleFactorLive -= Time.deltaTime * 1.5f;
            
            if (_scaleFactorLive < 1) { _scaleFactorLive = 1; }
                
            LiveSizeSet = _baseSizeLive * _scaleFactorLive;
            if (!_liveFX.enabled) {
                _liveFX.enabled = true;
            }
        }
        
        if (_scaleFactorGold == 1 && _goldFX.enabled) {
            _goldFX.enabled = false;
        }
        
        if (_scaleFactorLive == 1 && _liveFX.enabled) {
            _liveFX.enabled = false;
        }
    }
        
    void UpdateState(GameStates gameState, System.EventArgs e)
    {
        // Pause only sets the flag; whichever Start or Reset comes next clears it.
        if (gameState == GameStates.Pause)
        {
            _resetsPause = true;
        }
        if (gameState == GameStates.Start || gameState == GameStates.Reset)
        {
            if (!_resetsPause)
            {
                _oldValueLive = 0;
                _oldValueGold = 0;
            
                _newValueLive = 0;
                _newValueGold = 0;
            
                _scaleFactorGold = 1;
                _scaleFactorLive = 1;

                GoldSet = "0";
                LiveSet = "0";
            }
            else
            {
                _resetsPause = false;
            }
        }
    }
    
    /// <summary>
    /// Write-only setters that push text or a uniform scale into the labels.
    /// </summary>
    private string GoldSet
    {
        set
        {
            _goldLabel.text = value;
            _goldLabel.MarkAsChanged();
        }
    }
    
    private string LiveSet
    {
        set
        {
            _livesLabel.text = value;
        }
    }
    
    private float GoldSizeSet
    {
        set
        {
            _goldLabel.transform.localScale = new Vector2(value, value);
        }
    }
    
    private float LiveSizeSet
    {
        set
        {
            _livesLabel.transform.localScale = new Vector2(value, value);
        }
    }
}
