/*
 * Callback that returns an x and y offset for a letter, given as an int, through out parameters.
 */
namespace DorneMex.Fonts
{
    public delegate void LetterOffsetDelegate(int letter, out float offsetX, out float offsetY);
}
