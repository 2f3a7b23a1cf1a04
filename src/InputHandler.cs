/*
 * Enumerations for choosing an input device and a joystick slot, with AllJoysticks as the first
 * value.
 */
using UnityEngine;

public enum InputDevice
{
    Any,
    KeyboardAndMouse,
    Joystick
}

public enum Joystick
{
    AllJoysticks,
    Joystick1,
    Joystick2,
    Joystick3,
    Joystick4,
    Joystick5,
    Joystick6,
    Joystick7,
    Joystick8,
    Joystick9,
    Joystick10,
    Joystick11,
}
