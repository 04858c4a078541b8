using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class UVAnimation1 : MonoBehaviour {
	
	//make changes to these vars based on your textures
	public int uvAnimationTileX = 24; //24 frames in animation
	public int uvAnimationTileY = 1;
	public float framesPerSecond = 10.0f;
	
	public bool autoPlay;
	private Vector2 _size;

	private bool _isPlaying; 
	
	void  Start () {
		// Both tile counts must be positive; a zero makes the modulo in Update throw. Animate also
		// uses this size, so it should run after Start.
		_size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);

		if (autoPlay)
			_isPlaying = true;

		//start render
		GetComponent<Renderer>().enabled = _isPlaying;
		//set tile size
		GetComponent<Renderer>().material.SetTextureScale ("_Animated", _size);

	}

	void  Update () {

		if (!_isPlaying)
			return;
		
		//calculate index
		int index = (int)(Time.time*framesPerSecond);
		//repeat when exhausting all frames
		index = index % (uvAnimationTileX*uvAnimationTileY);
		
		//calculate current position in the texture
		float u = index % uvAnimationTileX;
		float v = index / uvAnimationTileX;
		
		//offset texture
		var offset = new Vector2(u*_size.x, 1.0f - _size.y - v*_size.y);
		GetComponent<Renderer>().material.SetTextureOffset ("_Animated", offset);	
	}
	
	public void Animate( bool animate, bool showFirstFrame )
	{
		_isPlaying = animate;
		// With showFirstFrame the renderer's enabled state is left as it was.
		if( !showFirstFrame ) {
			GetComponent<Renderer>().enabled = animate;
		} else {
			//offset texture
			var offset = new Vector2(0,0);
			GetComponent<Renderer>().material.SetTextureOffset ("_Animated", offset);	
			//set tile size
			GetComponent<Renderer>().material.SetTextureScale ("_Animated", _size);
		}
	}
}
