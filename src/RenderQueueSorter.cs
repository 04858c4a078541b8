/*
 * Copies each group's queue number onto the renderQueue of every non-null material in that group
 * during Awake, then destroys this component. If the static flag is already set, it destroys
 * itself without changing any material.
 */
using UnityEngine;

public class RenderQueueSorter : MonoBehaviour
{
	public QueueGroup[] queueGroups;
	
    [System.Serializable]
    public class QueueGroup
    {
		public int queue;
		public Material[] materials;
	}
	
	private static bool queuesSet;
	
	void Awake()
	{
		if (queuesSet)
		{
			Destroy(this);
			return;
		}
		
		for (int i = 0; i < queueGroups.Length; i++)
		{
			QueueGroup group = queueGroups[i];
			for (int j = 0; j < group.materials.Length; j++)
			{
				if (group.materials[j] != null)
				{
					group.materials[j].renderQueue = group.queue;
				}
			}
		}
		
		Destroy(this);
	}
}
