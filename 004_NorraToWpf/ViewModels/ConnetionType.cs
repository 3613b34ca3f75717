/*
 * Three connection kinds: simple, conference, and conference with a master.
 */
namespace NorraTo.Wpf.ViewModels
{
    public enum ConnetionType
    {
        Simple,
        Conference,
        ConferenceWithMaster
    }
}
