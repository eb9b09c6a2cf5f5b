/*
 * The three horizontal alignments that DrawText accepts. XNAVideo defaults to Left.
 */
namespace DorneMex.Fonts
{
    public enum TextAlignmentEnum
    {
        Left,
        Center,
        Right
    }
}
