/*
 * At Start, puts the attached TrailRenderer on the "Default" sorting layer with order 300, so it
 * draws above lower orders on that layer.
 */
using UnityEngine;

public class TrailRendererSortingOrder : MyBehaviour
{
    TrailRenderer Trail;

    public override void Start()
    {
        base.Start();

        Trail = GetComponent<TrailRenderer>();
        Trail.sortingLayerName = "Default";
        Trail.sortingOrder = 300;
    }
}
