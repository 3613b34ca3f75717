/*
 * Caller call states numbered from 1, so zero matches none of them.
 */
namespace NorraTo.Wpf.ViewModels
{
    public enum CallerState
    {
        Off = 1,
        Dialog,
        OutCall,
        InCall
    }

}
