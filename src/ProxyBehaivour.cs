/*
 * Forwards Unity collision and trigger callbacks to the object in delagateMediator. A BaseMediator
 * gets direct calls. Any other ITriggerDelegate is searched by reflection for a public method of
 * the same name, which is invoked if it exists. Nothing happens while delagateMediator is null.
 */
using System.Reflection;
using com.fenbenix.td.utils;
using UnityEngine;

public class ProxyBehaivour : MonoBehaviour
{	
	public ITriggerDelegate delagateMediator ;
	
	void OnCollisionEnter( Collision collision)
	{
		if (delagateMediator is BaseMediator)
			(delagateMediator as BaseMediator).OnCollisionEnter(collision);
		else
			CallMethod( "OnCollisionEnter", new object[] { collision} );
	}
	
	void OnCollisionExit( Collision collision)
	{
		if (delagateMediator is BaseMediator)
			(delagateMediator as BaseMediator).OnCollisionExit(collision);
		else
			CallMethod( "OnCollisionExit", new object[] { GetComponent<Collider>()} );
	}
	
	void OnCollisionStay( Collision collision)
	{
		
	}
	
	void OnTriggerEnter( Collider collider ) 
	{
		if (delagateMediator is BaseMediator)
			(delagateMediator as BaseMediator).OnTriggerEnter(collider);
		else
			CallMethod( "OnTriggerEnter", new object[] { collider} );
	}
	
	void OnTriggerExit( Collider collider )
	{
		if (delagateMediator is BaseMediator)
			(delagateMediator as BaseMediator).OnTriggerExit(collider);
		else
			CallMethod( "OnTriggerExit", new object[] { collider} );
	}
	
	protected void CallMethod( string methodName, object[] parms)
	{
		if( delagateMediator != null ) 
		{    
			// GetMethod by name finds only public methods and throws AmbiguousMatchException when
			// the type has several overloads of that name.
			MethodInfo mi = delagateMediator.GetType().GetMethod( methodName ); 
			if( mi != null ) 
			{                
				mi.Invoke( delagateMediator, parms ); 
			}
		}
	}
}
