/*
 * Shrinks the attached camera's viewport by a safe-zone margin on TV platforms, with the margin
 * stored in player preferences and read lazily once. Setting Offset does not touch the camera, so
 * UpdateSafeArea must be called afterward.
 */
using System;
using UnityEngine;

public class CameraSafeZoneEmulation : MonoBehaviour
{
  private static float? _offeset = new float?();

  private void Awake()
  {
    if (!Platforms.IsTv())
      return;
    this.UpdateSafeArea();
  }

  public void UpdateSafeArea()
  {
    Camera targetCamera = this.GetComponent<Camera>();
    if (targetCamera == null)
      return;
    // An offset of 0.03 gives the rect (0.03, 0.03, 0.94, 0.94).
    targetCamera.rect = new Rect(CameraSafeZoneEmulation.Offset, CameraSafeZoneEmulation.Offset, 1f - CameraSafeZoneEmulation.Offset * 2f, 1f - CameraSafeZoneEmulation.Offset * 2f);
  }

  public static float Offset
  {
    get
    {
      if (!CameraSafeZoneEmulation._offeset.HasValue)
        CameraSafeZoneEmulation._offeset = new float?(PlayerPrefs.GetFloat("SAOffset", 0.03f));
      return CameraSafeZoneEmulation._offeset.Value;
    }
    set
    {
      // Clamped to the range 0 to 0.1.
      CameraSafeZoneEmulation._offeset = new float?(Mathf.Min(Mathf.Max(value, 0.0f), 0.1f));
      PlayerPrefs.SetFloat("SAOffset", CameraSafeZoneEmulation._offeset.Value);
    }
  }
}
