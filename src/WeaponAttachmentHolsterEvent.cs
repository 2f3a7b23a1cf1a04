/*
 * An EventBase subclass with an empty body: no fields, no methods.
 */
using UnityEngine;

public class WeaponAttachmentHolsterEvent : EventBase
{
}
