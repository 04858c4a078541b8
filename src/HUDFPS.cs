using UnityEngine;

public class HUDFPS : BaseMediator
{
	[HideInInspector]
	public string currentFPS;
	[HideInInspector]
	public Color color;
	
	private UILabel _spriteText;
	private float accum = 0; // FPS accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
	private float timeleft;
	// Interval ended
	public float updateInterval = 0.5f;
	
	
	
	// Use this for initialization
	public override void Start ()
	{
		_spriteText = GetComponent<UILabel>();
		if(null != _spriteText){
			_spriteText.text = string.Empty;
		}
		// The first reading appears after updateInterval seconds; until then the label is blank.
		timeleft = updateInterval;  
	}
	
	// Update is called once per frame
	public override void Update ()
	{
	    timeleft -= Time.deltaTime;
	    // This averages per-frame rates scaled by timeScale. Frames of 0.02 s and 0.04 s give (50
	    // + 25) / 2 = 37.5. At timeScale 0 it reads 0.
	    accum += Time.timeScale/Time.deltaTime;
	    ++frames;
	      
		// Interval ended - update GUI text and start new interval
		if(timeleft <= 0.0){
			// display two fractional digits (f2 format)
			float fps = accum/frames;
			currentFPS = string.Format("{0:F2}",	fps);
			if(null != _spriteText){
				_spriteText.text = currentFPS;
			}
			
			// Below 10 is red, 10 to under 30 is yellow, otherwise green. The colour is only
			// stored in the field, not applied to the label here.
			if ( fps < 10){
				color = Color.red;
			}
			else 
				if ( fps < 30){
					color = Color.yellow;
				}
				else{
					color =  Color.green;
				}
			
			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
		}
	}
}
