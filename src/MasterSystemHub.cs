/*
 * Declares a SystemHubBase subclass that adds no members of its own.
 */
using UnityEngine;

public class MasterSystemHub:SystemHubBase {
}
