/*
 * Pushes fadeIntensity into the effect material before each camera render; its OnRenderImage does
 * nothing with the images.
 */
using UnityEngine;

[AddComponentMenu ("Image Effects/GrayscaleLerpShader")]
[ExecuteInEditMode]
public class Fader : ImageEffectBase 
{
	public float fadeIntensity;
	public bool isRunning;
	
	void OnPreRender() {
		material.SetFloat("fadeIntensity", fadeIntensity);
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination) {
	}
}
