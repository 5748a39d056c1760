/*
 * Lists four camera control modes, numbered 0 to 3.
 */
using System;

namespace Cyvanix.Cobitto
{
    public enum CameraControlMode : int
    {
        Fixed,
        Look,
        Gaze,
        Lazy,
    }
}
