/*
 * Search timing choice, instant or delayed, with Instant as the zero default.
 */
namespace NorraTo.Wpf.Controls
{
    public enum SearchMode
    {
        Instant,
        Delayed
    }
}
