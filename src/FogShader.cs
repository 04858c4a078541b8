using UnityEngine;

/// <summary>
/// Fullscreen fog pass. The fields are copied to the shader every frame, so runtime changes show at
/// once.
/// </summary>
public class FogShader : ImageEffectBase
{
	public float fogNear;
	public float fogFar;
	public float fogAltScale;
	public float fogThinning;
	
	public Color fogColor;
	public float fogTime; //time in seconds to raise fog

	// default values
	private float _defaultNear;
	private float _defaultFar;
	
	
	/// <summary>
	/// Gets the default near.
	/// </summary>
	/// <value>The default near.</value>
	public float DefaultNear
	{
		get
		{
			return _defaultNear;
		}
	}
	/// <summary>
	/// Gets the default far.
	/// </summary>
	/// <value>The default Far.</value>
	public float DefaultFar
	{
		get
		{
			return _defaultFar;
		}
	}
		
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{   
		material.SetFloat("_FogNear", fogNear);
		material.SetFloat("_FogFar", fogFar);
		material.SetFloat("_FogAltScale", fogAltScale);
		material.SetFloat("_FogThinning", fogThinning);
		material.SetColor("_FogColor", fogColor);
	    
		Graphics.Blit (source, destination, material); // simply blit to the destination 
	}
	
	// store the default values
	void Awake()
	{
		_defaultFar = fogFar;
		_defaultNear = fogNear;
	}
}
