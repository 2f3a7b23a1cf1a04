/*
 * EventBase subclass that declares no members.
 */
using UnityEngine;

public class PlayerBattleReadyEvent : EventBase
{
}
