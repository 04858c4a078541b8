/*
 * Wraps a Unity Animation so that clips are played, stopped and cross-faded by name, with per-clip
 * start and finish callbacks. The constructor indexes the AnimationStates by clip name. Play and
 * CrossFade ignore names not in that table; otherwise they record the name, fire its start handler
 * and arm _callFinishEvent. AnimationDone, called from outside, fires the matching finish handler
 * at most once per armed play.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace com.fenbenix.td.utils.render
{

	public class MeshAnimation {
		
		public delegate void OnAnimationDidFinishDelegate();
		
		public delegate void OnAnimationDidStartDelegate();
		
		public delegate void OnAnimationRunningDelegate();
		
		public Dictionary<string, OnAnimationDidStartDelegate> onAnimationDidStart;
				
		public Dictionary<string, OnAnimationDidFinishDelegate> onAnimationDidFinish;
		
		protected Animation	_animation;
		
		protected Hashtable	_animationStates;
		
		private string _playingAnimationName;
		
		// we could start another animation when animation did end
		// in this case we need to call the end event once
		public bool _callFinishEvent;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="com.fenbenix.td.utils.render.MeshAnimation"/> class.
		/// </summary>
		/// <param name='animation'>
		/// Animation.
		/// </param>
		public MeshAnimation(  Animation animation ) {
			
			onAnimationDidStart = new Dictionary<string,OnAnimationDidStartDelegate>();
			onAnimationDidFinish = new Dictionary<string,OnAnimationDidFinishDelegate>();
			
			_animation = animation;
			
			// The state table is built only when the Animation has clips, so the name-based
			// methods need at least one clip; two clips sharing a name make Hashtable.Add throw.
			if( animation.GetClipCount() > 0 ) {
				
				_animationStates = new Hashtable() ;
				
				foreach( AnimationState state in animation ) {
					_animationStates.Add( state.clip.name, state );
				}
			}
			
		}
		
		/// <summary>
		/// Gets the playing animation name.
		/// </summary>
		/// <value>
		/// The name of the playing animation.
		/// </value>
		public string playingAnimationName{
			get{
				// Fills the name lazily from the default clip when something is playing that was
				// not started through Play or CrossFade, or after Stop cleared it.
				if(isPlaying && string.IsNullOrEmpty(_playingAnimationName)){
					_playingAnimationName = animation.clip.name;
				}
				return _playingAnimationName;
			}
		}
		
		public void Play( string name ) {
			
			// The Hashtable indexer returns null for an unknown key, so an unregistered name does
			// nothing.
			if( _animationStates[ name ] != null && null != _animation ) {
				
				_playingAnimationName = name;
					
				if(onAnimationDidStart.ContainsKey(playingAnimationName )){
					
					OnAnimationDidStartDelegate onAnimationDidStartDelegate; 
					
					if ( onAnimationDidStart.TryGetValue( playingAnimationName, out onAnimationDidStartDelegate ) )
					{  
					    if( onAnimationDidStartDelegate != null ){ onAnimationDidStartDelegate(); }
					}
				}
				
				
				// Arming the flag lets the next AnimationDone fire a finish handler; playing again
				// before that call re-arms the flag rather than queuing a second call.
				_callFinishEvent = true;
				_animation.Play( name );	
				
			}
		}
		
		public void Stop( string name ) {
			
			if( _animationStates[ name ] != null && null != _animation ) {
				
					// Clearing the name leaves _callFinishEvent armed.
					_playingAnimationName = null;
					_animation.Stop( name );
			}
		}
		
		public void StopAll() {
			if(null != _animation)
			{
				_animation.Stop();
			}
		}
		
		public void CrossFade( string name ) {
						
			if( _animationStates[ name ] != null  && null != _animation) {
				
				_playingAnimationName = name;
				if( onAnimationDidStart.ContainsKey(playingAnimationName ) ){
					
					OnAnimationDidStartDelegate onAnimationDidStartDelegate;
					
					if ( onAnimationDidStart.TryGetValue( playingAnimationName, out onAnimationDidStartDelegate ) )
					{  
					    if( onAnimationDidStartDelegate != null ){ onAnimationDidStartDelegate(); }
					}
				}
				_callFinishEvent = true;
				
				_animation.CrossFade( name );
				
				
			
			}
		}
		
		public void SetSpeed( string name, float speed ) {
			
			AnimationState animationState = (AnimationState) _animationStates[ name ];
			
			if( animationState != null ) {
				
					animationState.speed = speed;
					
			}
		}
		
		public bool isPlaying{
			get{
				return null != _animation && _animation.isPlaying;	
			}
		}
		
		public void AnimationDone( string animationName ) 
		{	
	    	// With no finish handlers registered the flag stays set; otherwise it is cleared even
	    	// when this name has no handler. Example: Play("run") then AnimationDone("run") runs
	    	// its handler, and a second AnimationDone("run") does nothing until the next Play or
	    	// CrossFade.
	    	if( onAnimationDidFinish.Count > 0 && _callFinishEvent ) {
			
				_callFinishEvent = false;
				
				OnAnimationDidFinishDelegate onAnimationDidFinishDelegate; 
				
				if ( onAnimationDidFinish.TryGetValue( animationName, out onAnimationDidFinishDelegate ) )
				{  
				    if( onAnimationDidFinishDelegate != null ){ onAnimationDidFinishDelegate(); }
				}
				
			}
	
		}
		/// <summary>
		/// Gets the animation.
		/// </summary>
		/// <value>
		/// The animation.
		/// </value>
		public Animation animation { 
			get { return _animation; } 
		}
		
		/// <summary>
		/// Gets the animation states.
		/// </summary>
		/// <value>
		/// The animation states.
		/// </value>
		public Hashtable animationStates { 
			// Returns the internal table itself, so callers' changes affect lookups here.
			get { return _animationStates; } 
		}
	}
}
