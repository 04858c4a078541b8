// Stand-in for the Unity engine: AsyncOperation (finished by the player loop).
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		public float progress { get; private set; }
		internal void Finish() { isDone = true; progress = 1f; }
	}
}
