/*
 * Declares screen orientation and light or dark theme enumerations.
 */
namespace MauiLib;

public enum ScreenOrientation
{
    Unspecified = -1,
    Landscape = 0,
    ReverseLandscape = 8,
    Portrait = 1,
    ReversePortrait = 9,
    FullSensor = 10
}

public enum BaseTheme
{
    Light,
    Dark
}
