/*
 * Reads and writes the system clipboard through GUIUtility's static systemCopyBuffer property,
 * which is looked up by reflection.
 */
using System.Reflection;
using UnityEngine;

public class ClipboardHelper
{
  private static PropertyInfo m_systemCopyBufferProperty;

  private static PropertyInfo GetSystemCopyBufferProperty()
  {
    // The lookup runs once and is cached; if the property cannot be found an exception is thrown
    // and the cache stays null, so the next call retries.
    if (ClipboardHelper.m_systemCopyBufferProperty == null)
    {
      System.Type type = typeof (GUIUtility);
      ClipboardHelper.m_systemCopyBufferProperty = type.GetProperty("systemCopyBuffer", BindingFlags.Static | BindingFlags.NonPublic);
      if (ClipboardHelper.m_systemCopyBufferProperty == null)
        throw new System.Exception("Can't access internal member 'GUIUtility.systemCopyBuffer' it may have been removed / renamed");
    }
    return ClipboardHelper.m_systemCopyBufferProperty;
  }

  public static string clipBoard
  {
    get
    {
      return (string) ClipboardHelper.GetSystemCopyBufferProperty().GetValue(null, (object[]) null);
    }
    set
    {
      ClipboardHelper.GetSystemCopyBufferProperty().SetValue(null, value, (object[]) null);
    }
  }
}
