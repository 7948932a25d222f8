/*
 * Whether the modification date is shown, stored as 0 (Off) or 1 (On).
 */
namespace AppManagement
{
    public enum DisplayMode
    {
        Off,
        On,
    }
}
