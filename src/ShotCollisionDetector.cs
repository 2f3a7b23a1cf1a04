/*
 * Declares an empty MyBehaviour subclass that adds no fields or behaviour.
 */
using UnityEngine;

public class ShotCollisionDetector : MyBehaviour
{
}
