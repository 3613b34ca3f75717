/*
 * Three modes with implicit values 0, 1 and 2, where Simple is the default.
 */
namespace NorraTo.Domain.Models
{
    public enum ControlBoardMode
    {
        Simple,
        Extended,
        Levels
    }
}
