using Selrodex.UnifiedClient.ViewModels.Models.Call;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout
{
	/// <summary>
	/// Comparer used to compare dominant speaker ranking of participant stream infos.
	/// </summary>
	internal class DominantSpeakerRankComparer : IComparer<ParticipantStreamInfo>
    {
        /// <summary>
        /// Compares the dominant speaker ranks of the given participant stream infos.
        /// </summary>
        /// <param name="x">The first participant stream info to compare.</param>
        /// <param name="y">The second participant stream info to compare.</param>
        /// <returns>An integer representing the result of the comparison.</returns>
        public int Compare(ParticipantStreamInfo? x, ParticipantStreamInfo? y)
        {
            if (x == null && y == null)
            {
                // The two are both null, therefore equal.
                return 0;
            }
            
            if (x == null)
            {
                // x is null and y isn't therefore y comes first.
                return 1;
            }

            if (y == null)
            {
                // y is null and x isn't therefore x comes first.
                return -1;
			}


            if (x.DominantSpeakerRank < 0 && y.DominantSpeakerRank < 0)
            {
                // Both of them aren't ranked therefore are equal and no method of knowing which is better.
                return 0;
            }

            if (x.DominantSpeakerRank < 0)
            {
                // x isn't even ranked, therefore y comes first since it is ranked.
                return 1;
            }

            if (y.DominantSpeakerRank < 0)
            {
                // x is the only one that is ranked therefore it comes first.
                return -1;
            }

            // They are both ranked therefore the one with the lower number comes first.
            return x.DominantSpeakerRank.CompareTo(y.DominantSpeakerRank);
        }
    }
}
