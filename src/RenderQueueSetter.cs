/*
 * On Awake writes each group's queue into its materials' renderQueue, skipping null entries; on
 * destroy sets those materials back to 3000, Unity's Transparent queue.
 */
using System;
using UnityEngine;

public class RenderQueueSetter : MonoBehaviour {
	 
	public QueueGroup[] queueGroups;
	private static bool queuesSet = false;
	
	void Awake() 
	{
		// The static flag is shared by every instance; when it is set, this component removes
		// itself without assigning any queues.
		if(queuesSet) 
		{
			Destroy(this);	//whoewver set the queues will take care of the disposal
			return;
		}
	
		
		for (int i = 0; i < queueGroups.Length; i++) 
		{
			QueueGroup qg = queueGroups[i];
			
			for(int j = 0; j < qg.materials.Length; j++) 
			{
				if(qg.materials[j] != null) {
					qg.materials[j].renderQueue = qg.queue;
				}
			}
		}
	}
	
	void OnDestroy() 
	{
		for (int i = 0; i < queueGroups.Length; i++) 
		{
			QueueGroup qg = queueGroups[i];
			
			for(int j = 0; j < qg.materials.Length; j++) 
			{
				if(qg.materials[j] != null) 
				        {
					qg.materials[j].renderQueue = 3000;
				}
			}
		}
	}
	
	[Serializable]
	public class QueueGroup {
		public int queue;
		public Material[] materials;
	}
}
