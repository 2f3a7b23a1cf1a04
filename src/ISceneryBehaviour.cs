/*
 * Pair of callbacks for scenery being activated or deactivated.
 */
using UnityEngine;

public interface ISceneryBehaviour
{
    void OnActivateScenery();
    void OnDeactivateScenery();
}
