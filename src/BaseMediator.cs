/*
 * Base MonoBehaviour whose Unity callbacks are empty virtual methods, so subclasses override only
 * the ones they need. Awake optionally keeps the object alive across scene loads and then sets
 * IsAwaken.
 */
using UnityEngine;

public class BaseMediator : MonoBehaviour
{
  public bool IsAwaken { get; protected set; }
  public bool doNotDestroy;

  /// <summary>
  /// An override that skips base.Awake() leaves IsAwaken false and ignores doNotDestroy.
  /// </summary>
  public virtual void Awake()
  {
    if (doNotDestroy)
    {
      DontDestroyOnLoad(gameObject);
    }
    IsAwaken = true;
  }

  public virtual void Start()
  {
  }

  public virtual void Update()
  {
  }

  public virtual void LateUpdate()
  {
  }

  public virtual void OnTriggerEnter(Collider collider)
  {
  }

  public virtual void OnTriggerExit(Collider collider)
  {
  }

  public virtual void OnCollisionEnter(Collision collision)
  {
  }

  public virtual void OnCollisionExit(Collision collision)
  {
  }

  public virtual void OnCollisionStay(Collision collision)
  {
  }
}
