/*
 * Connection level: Disconnected is the zero default, then partial, then full.
 */
namespace NorraTo.Wpf.ViewModels
{
    public enum ConnectedState
    {
        Disconnected = default,
        PartiallyConnected = 1,
        FullConnected = 2
    }
}
