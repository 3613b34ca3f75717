/*
 * Header orientation, horizontal or vertical, plus None, numbered from 1.
 */
namespace NorraTo.Wpf.ViewModels
{
    public enum HeaderTypeValue
    {
        Horizontal = 1,
        Vertical,
        None
    }
}
