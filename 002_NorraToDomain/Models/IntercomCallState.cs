/*
 * Call states from 0 to 3, where Off is the default that a new IntercomAbonent starts in.
 */
namespace NorraTo.Domain.Models
{
    public enum IntercomCallState
    {
        Off,
        InCall,
        OutCall,
        Dialog
    }
}
