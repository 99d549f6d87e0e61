using Selrodex.UnifiedClient.ViewModels.Models.Call;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout
{
	/// <summary>
	/// Class holding methods and constants pertaining to the participant gallery.
	/// </summary>
	internal static class ParticipantGalleryHelper
	{
		/// <summary>
		/// Padding in between the participants.
		/// </summary>
		public const int ParticipantsPadding = 8;

		private const int XsMaxGridItems = 6;
		private const int SmMaxGridItems = 6;
		private const int MdMaxGridItems = 6;
		private const int LgMaxGridItems = 6;
		private const int XlMaxGridItems = 6;
		private const int XxlMaxGridItems = 6;

		private const int XsMaxHorizontalGalleryItems = 3;
		private const int SmMaxHorizontalGalleryItems = 4;
		private const int MdMaxHorizontalGalleryItems = 4;
		private const int LgMaxHorizontalGalleryItems = 6;
		private const int XlMaxHorizontalGalleryItems = 6;
		private const int XxlMaxHorizontalGalleryItems = 6;

        /// <summary>
        /// Gets the maximum number of items that can be in the grid at once based off of the breakpoint provided.
        /// </summary>
        /// <param name="breakpoint">The breakpoint to get the grid size from.</param>
        /// <returns>The maximum amount of items that can be in the grid.</returns>
        public static int GetMaxGridItems(Breakpoint breakpoint)
        {
            int maxItems = breakpoint switch
            {
                Breakpoint.Xs => XsMaxGridItems,
                Breakpoint.Sm => SmMaxGridItems,
                Breakpoint.Md => MdMaxGridItems,
                Breakpoint.Lg => LgMaxGridItems, 
                Breakpoint.Xl => XlMaxGridItems,
                Breakpoint.Xxl => XxlMaxGridItems, 
                _ => XsMaxGridItems
            };

            return maxItems;
        }

        public static int GetMaxHorizontalGalleryItems(Breakpoint breakpoint)
        {
			int maxItems = breakpoint switch
			{
                Breakpoint.Xs => XsMaxHorizontalGalleryItems,
                Breakpoint.Sm => SmMaxHorizontalGalleryItems,
                Breakpoint.Md => MdMaxHorizontalGalleryItems,
                Breakpoint.Lg => LgMaxHorizontalGalleryItems,
                Breakpoint.Xl => XlMaxHorizontalGalleryItems,
                Breakpoint.Xxl => XxlMaxHorizontalGalleryItems,
                _ => XsMaxHorizontalGalleryItems
            };

            return maxItems;
        }

        /// <summary>
        /// Orders the given participant stream infos based off of the dominant speaker rank group. Participants are
        /// sorted by dominant speaker rank and split into groups of the given size; within a group the original order is kept.
        /// The order of presedence from high to low is (first group) -> (second group) -> (and so on).
        /// </summary>
        /// <param name="participantStreamInfos">The participant stream infos to order.</param>
        /// <param name="groupSize">The size of the grouping.</param>
        /// <returns>Participant stream infos ordered by their dominant speaker rank group.</returns>
        public static List<ParticipantStreamInfo> OrderByDominantSpeakerRankGroup(this List<ParticipantStreamInfo> participantStreamInfos, int groupSize)
        {
            DominantSpeakerRankComparer comparer = new();

            return participantStreamInfos.Select((participantStreamInfo, originalIndex) =>
            new { participantStreamInfo, originalIndex }).OrderBy(x => x.participantStreamInfo, comparer)
                .Select((value, orderedIndex) => new { value.participantStreamInfo, value.originalIndex, dominantSpeakerRankGroup = CalculateDominantSpeakerRankGroup(orderedIndex, groupSize) })
                .OrderBy(x => x.originalIndex)
                .OrderBy(x => x.dominantSpeakerRankGroup)
                .Select(x => x.participantStreamInfo).ToList();
        }

        /// <summary>
        /// Calculates the group of the dominant speaker given the index and the group size.
        /// If the index is less than zero, the index itself is returned as the group.
        /// </summary>
        /// <param name="index">The index of the dominant speaker to get the group from.</param>
        /// <param name="groupSize">The size of the grouping.</param>
        /// <returns>The group the index belongs to.</returns>
        private static int CalculateDominantSpeakerRankGroup(int index, int groupSize)
        {
            return index < 0 ? index : groupSize > 0 ? (index / groupSize) : index;
        }
	}
}
