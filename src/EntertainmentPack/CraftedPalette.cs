/*
 * Immutable color value holding both hue, saturation and brightness and red, green and blue
 * channels; the constructor stores all six exactly as given.
 */
namespace EntertainmentPack;

public readonly struct CraftedPalette
{
    public readonly float Hue;
    public readonly float Saturation;
    public readonly float Brightness;
    public readonly float Red;
    public readonly float Green;
    public readonly float Blue;

    public CraftedPalette(float hue, float saturation, float brightness, float red, float green, float blue)
    {
        Hue = hue; Saturation = saturation; Brightness = brightness;
        Red = red; Green = green; Blue = blue;
    }
}
