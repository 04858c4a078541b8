/*
 * Pairs a card category with its UI atlas, serializable for the inspector.
 */
using System;
using com.fenbenix.td.core;
using UnityEngine;

[System.Serializable]
public class UIAtlasObject
{
    public CardCategories category;
    public UIAtlas atlas;
}
