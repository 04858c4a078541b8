/*
 * Each frame copies lumIntensity into the effect material and blits the camera image through that
 * material to the destination.
 */
using UnityEngine;

[AddComponentMenu ("Image Effects/GrayscaleLerpShader")]
public class Grayscaler : ImageEffectBase 
{
	public bool isRunning;
	public float lumIntensity;
	void OnRenderImage (RenderTexture source, RenderTexture destination) 
	{
		material.SetFloat("lumIntensity", this.lumIntensity);
		Graphics.Blit (source, destination, material);
	}
}
