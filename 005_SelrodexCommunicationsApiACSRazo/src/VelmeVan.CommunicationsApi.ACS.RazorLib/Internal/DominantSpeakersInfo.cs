/*
 * Immutable record that pairs an array of communication identifiers with a timestamp.
 */
using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    internal record DominantSpeakersInfo(CommunicationIdentifierInternal[] SpeakersList, DateTime Timestamp)
    {
    }
}
