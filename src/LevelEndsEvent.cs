/*
 * Empty event type marked System.Obsolete, so referencing it produces a build warning.
 */
using UnityEngine;

[System.Obsolete]
public class LevelEndsEvent : EventBase
{
}
