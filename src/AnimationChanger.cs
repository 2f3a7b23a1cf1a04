/*
 * Declares an empty MyBehaviour subclass that adds no members of its own.
 */
using UnityEngine;

public class AnimationChanger : MyBehaviour
{
    
}
