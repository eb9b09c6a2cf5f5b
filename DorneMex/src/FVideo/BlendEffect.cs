/*
 * Names the blend modes that XNAVideo can switch the device to before a draw.
 */
namespace DorneMex.FVideo
{
    public enum BlendEffect
    {
        None,
        LightSpot
    }
}
