/*
 * Launch action kinds and launch sources, numbered from 1 so zero matches neither.
 */
namespace Nornelin.Launch
{
    public enum LaunchActionTypes
    {
        OpenBook = 1,
        OpenLibrary = 2
    }

    public enum LaunchParameterTypes
    {
        Tile = 1,
        Toast = 2
    }
}
