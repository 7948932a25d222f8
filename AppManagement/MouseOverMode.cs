/*
 * Mouse-over setting, stored as 0 (Opacity) or 1 (ComplementaryColor).
 */
namespace AppManagement
{
    public enum MouseOverMode
    {
        Opacity,
        ComplementaryColor,
    }
}
