/*
 * Drawing layers, declared from BackdropFar through building pieces, people, overlays and pipes to
 * Cursor. Each layer's number is its place in this list, from 0 to 20.
 */
namespace Game.Entities.Config {
    public enum AnimationLayer
    {
        BackdropFar,
        BackdropClouds,
        BackdropBedrock,
        BackdropGround,
        BackdropRocks,
        BackdropPipe,
        RightEndcap,
        LotOverlay,
        EmptyFloor,
        LeftEndcap,
        Wallpaper,
        Grime,
        Worker,
        Deco,
        Walker,
        Foreground,
        Border,
        GridOverlay,
        FrontCloset,
        Pipes,
        Cursor
    }
}
