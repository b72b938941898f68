/*
 * Horizontal alignment of menu text; LEFT is an alias of Left.
 */
namespace IxdaTra
{
    public enum MenuTextJustify
    {
        Left,
        Center,

        LEFT = Left
    }
}
