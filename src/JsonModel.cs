/*
 * Empty serializable abstract base class with no members.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class JsonModel
{
}
