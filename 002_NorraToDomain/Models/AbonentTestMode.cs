/*
 * Bit flags for test modes that can be combined, where composite names OR the single bits
 * together, so All is 1+2+4+8+16+32 = 63 and Off equals None at zero.
 */
using System;

namespace NorraTo.Domain.Models
{
    [Flags]
    public enum AbonentTestMode : int
    {
        None = 0,
        Off = None,
        Tone = 1,
        Loop = 2,
        LoopBack = 4,
        Tone2 = 8,
        ToneServer = 16,
        Tone2Server = 32,
        LoopAndTone = Loop | Tone,
        LoopAndTone2 = Loop | Tone2,
        ToneAll = Tone | ToneServer,
        Tone2All = Tone2 | Tone2Server,
        All = LoopAndTone | ToneAll | Tone2All | LoopBack
    }
}
