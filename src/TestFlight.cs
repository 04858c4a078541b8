/*
 * Writes prefixed log and checkpoint messages to the Unity console when running in the editor, and
 * does nothing in player builds.
 */
using UnityEngine;

public static class TestFlight
{
    public static void Log(string str)
    {
        if(Application.isEditor)
        {
            Debug.Log("TestFlight log: " + str);
            return;
        }
    }

    public static void Checkpoint(string str)
    {
        if(Application.isEditor)
        {
            Debug.Log("TestFlight checkpoint: " + str);
            return;
        }
    }
}
