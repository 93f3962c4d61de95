/*
 * Names key-triggered actions in numbered groups: interface toggles and quicksave from 2, speed
 * from 10, camera moves from 20, and snapping camera moves from 30.
 */
using UnityEngine;

namespace Game.Services.Input {
    
    public enum KeyAction
    {
        None,
        HideUI = 2,
        ShowGround,
        Quicksave,

        SpeedPauseToggle = 10,
        SpeedStandard,
        SpeedFast,

        CameraUp = 20,
        CameraDown,
        CameraLeft,
        CameraRight,
        CameraZoomIn,
        CameraZoomOut,

        CameraUpSnap = 30,
        CameraDownSnap,
        CameraLeftSnap,
        CameraRightSnap,
        CameraZoomInSnap,
        CameraZoomOutSnap,
    }
}
