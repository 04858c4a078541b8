/*
 * In Awake, sets the UIRoot's manual and minimum height to 640 when Platforms.LessThen768 is true.
 */
using UnityEngine;

public class UIRootComicsAdapter : MonoBehaviour
{
    void Awake()
    {
        if (Platforms.LessThen768)
        {
            GetComponent<UIRoot>().manualHeight = 640;
            GetComponent<UIRoot>().minimumHeight = 640;
        }
    }
}
