using UnityEngine;

/// <summary>
/// This is just an empty component, used to avoid confusion.
/// It declares a certain GameObject as being a SystemRoot.
/// This usually goes hand in hand with the SystemHub component.
/// 
/// SystemRoot, as this namespace describes it, is something
/// that exists at the top of a hierarchy. A system root should
/// not have any other System components as parents, unless it
/// also has other elements that would deem it a SystemHub
/// instead.
///
/// In other words, SystemRoots are usually at the root of
/// a group of connected gameplay mechanics.
/// </summary>
[DisallowMultipleComponent]
public class SystemRoot : MyBehaviour
{
    
}
