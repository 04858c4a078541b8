/*
 * On Awake, sets the camera background to black on Android and white elsewhere, and on Android
 * immediately destroys the referenced UIRootAdapter.
 */
using UnityEngine;

namespace com.fenbenix.td.utils
{
	[RequireComponent(typeof(Camera))]
	public class LoadingScreenCameraController : MonoBehaviour
	{
		[SerializeField] private UIRootAdapter _rootAdapter;

		public void Awake()
		{
            GetComponent<Camera>().backgroundColor = Application.platform != RuntimePlatform.Android ? Color.white : Color.black;

            if (Application.platform == RuntimePlatform.Android && _rootAdapter != null)
                DestroyImmediate(_rootAdapter);
		}
	}
}
