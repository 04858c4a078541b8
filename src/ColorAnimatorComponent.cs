/*
 * Flashes the emission color of a set of materials to a target color, then fades it back toward
 * each material's saved original every frame. onAdd collects shared materials from the listed
 * renderers, or from the owner's renderer when none are listed. RunColorAnimation saves each
 * material's original emission the first time it is touched and applies the target. Because shared
 * materials are edited, the change shows on every renderer that uses them.
 */
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;

public class ColorAnimatorComponent : GameEntityComponent
{
    public Renderer[] renderersToAnimate;

    private List<Material> _materialsToAffect;
    private Dictionary<Material, Color> _defaultMaterialColors;

    private bool _isRunning = false;
    /// <summary>
    /// Lerp rate per second; replaced on every RunColorAnimation call.
    /// </summary>
    private float _coloringSpeed = 3.0f;

    public ColorAnimatorComponent()
        :base()
    {
        _materialsToAffect = new List<Material>();
        _defaultMaterialColors = new Dictionary<Material, Color>();
    }

    public float ColoringSpeed
    {
        set 
        {
            _coloringSpeed = value;
        }
    }

    public void RunColorAnimation(Color targetColor, float coloringSpeed)
    {
        if (Owner == null || _materialsToAffect.Count == 0)
            return;

        _coloringSpeed = coloringSpeed;
        // Setting IsRunning first writes the saved originals back, so the target is then applied
        // over the original and not over a half-faded color.
        IsRunning = true;
        for (int i = 0; i < _materialsToAffect.Count; ++i)
        {
            if (_materialsToAffect[i].HasProperty("_Emission"))
            {
                if (!_defaultMaterialColors.ContainsKey(_materialsToAffect[i]))
                {
                    _defaultMaterialColors.Add(_materialsToAffect[i], _materialsToAffect[i].GetColor("_Emission"));
                }

                _materialsToAffect[i].SetColor("_Emission", targetColor);
            }
        }
    }

    protected override void onReset()
    {
        base.onReset();
        // Stopping also restores every saved original emission through the IsRunning setter.
        IsRunning = false;
    }

    protected override void onAdd()
    {
        base.onAdd();
        // Each listed renderer contributes only its first shared material; otherwise the owner's
        // renderer supplies all of its shared materials.
        if (renderersToAnimate != null && renderersToAnimate.Length > 0)
        {
            if (_materialsToAffect == null)
                _materialsToAffect = new List<Material>();
            else
            {
                _materialsToAffect.Clear();
                _materialsToAffect.TrimExcess();
            }

            foreach (Renderer rendererToAffect in renderersToAnimate)
                _materialsToAffect.Add(rendererToAffect.sharedMaterial);
        }
        else if (Owner != null)
        {
            if (null != Owner.info.renderer)
            {
                _materialsToAffect = new List<Material>(Owner.info.renderer.sharedMaterials);         
            }
        }
    }

    public override void Update()
    {
        if (_isRunning)
        {
            for (int i = 0; i < _materialsToAffect.Count; i++)
            {
                if (_materialsToAffect[i].HasProperty("_Emission"))
                {
                    // t = deltaTime * speed, so at speed 3 and 60 fps each frame covers about 5%
                    // of the remaining distance and approaches the original gradually. The fade
                    // ends once the lerped color compares equal to the original.
                    Color currentMaterialColor = Color.Lerp(_materialsToAffect[i].GetColor("_Emission"), _defaultMaterialColors[_materialsToAffect[i]], Time.deltaTime * _coloringSpeed);
                    _materialsToAffect[i].SetColor("_Emission", currentMaterialColor);
                    if (currentMaterialColor == _defaultMaterialColors[_materialsToAffect[i]])
                    {
                        // One material finishing, or lacking _Emission, sets IsRunning to false,
                        // and that restores every material at once.
                        IsRunning = false;
                        _materialsToAffect[i].SetColor("_Emission", _defaultMaterialColors[_materialsToAffect[i]]);
                    }
                }
                else
                    IsRunning = false;
            }
        }
    }

    /// <summary>
    /// Both true and false write every saved original emission back to its material.
    /// </summary>
    public bool IsRunning
    {
        set 
        {
            _isRunning = value;
            for (int i = 0; i < _materialsToAffect.Count; i++)
            {
                if (_materialsToAffect[i].HasProperty("_Emission") && _defaultMaterialColors.ContainsKey(_materialsToAffect[i]))
                    _materialsToAffect[i].SetColor("_Emission", _defaultMaterialColors[_materialsToAffect[i]]);
            }
        }
        get 
        { 
            return _isRunning; 
        }
    }

}
