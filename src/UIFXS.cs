/*
 * Serializable pairing of a UI effect trigger with its effect objects.
 */
using System;
using UnityEngine;
using com.fenbenix.td.core;

[Serializable]
public class UIFXS
{
    public UIFXEvents fxTrigger;
    public UIFXObject[] fxArray;
}
