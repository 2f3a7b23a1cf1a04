/*
 * Serializable tag and description pairs for radial items, gathered in an array by
 * RadialItemsTextResources.
 */
using UnityEngine;

using System;
using GALDEVIO.Localization;

[Serializable]
public class RadialItemDescriptionResources
{
    public string TAG;
    public string Description;
}

[Serializable]
public class RadialItemsTextResources
{
    public RadialItemDescriptionResources[] ItemsTexts;
}
