/*
 * Hands out thumbnail placeholder variant numbers at random and repeats none until every variant
 * of that shape has been used, keeping separate static pools for square (1 to 12) and rectangle (1
 * to 4) placeholders. GetThumbnailPlaceholderVariant draws from its pool and shrinks it; when the
 * pool empties, a reinitialize helper refills it minus the variant just given and holds that
 * variant back, so the next draw cannot repeat it across the refill.
 */
namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public static class ThumbnailManager
    {
        private static List<int> squarePlaceholders = GetInitialSquarePlaceholders();
        private static List<int> rectanglePlaceholders = GetInitialRectanglePlaceholders();
        /// <summary>
        /// -1 means no variant is held back; any other value goes back into its pool after the next
        /// draw.
        /// </summary>
        private static int lastSquarePlaceholderVariant = -1;
        private static int lastRectanglePlaceholderVariant = -1;

        public static int GetThumbnailPlaceholderVariant(ThumbnailPlaceholderType thumbnailPlaceholderType)
        {
            var placeholders = thumbnailPlaceholderType == ThumbnailPlaceholderType.Square ? squarePlaceholders : rectanglePlaceholders;

            var random = new Random();

            var randomIndex = random.Next(0, placeholders.Count);
            var randomPlaceholderVariant = placeholders[randomIndex];

            placeholders.RemoveAt(randomIndex);

            // A variant held back by the last refill returns to the pool only after this draw, so
            // it cannot be picked twice in a row.
            if (thumbnailPlaceholderType == ThumbnailPlaceholderType.Square && lastSquarePlaceholderVariant >= 0)
            {
                placeholders.Add(lastSquarePlaceholderVariant);
                lastSquarePlaceholderVariant = -1;
            }
            else if (thumbnailPlaceholderType == ThumbnailPlaceholderType.Rectangle && lastRectanglePlaceholderVariant >= 0)
            {
                placeholders.Add(lastRectanglePlaceholderVariant);
                lastRectanglePlaceholderVariant = -1;
            }

            if (!placeholders.Any())
            {
                if (thumbnailPlaceholderType == ThumbnailPlaceholderType.Square)
                {
                    ReinitializeSquarePlaceholders(randomPlaceholderVariant);
                }
                else
                {
                    ReinitializeRectanglePlaceholders(randomPlaceholderVariant);
                }
            }

            return randomPlaceholderVariant;
        }

        private static void ReinitializeSquarePlaceholders(int lastPlaceholderVariant)
        {
            squarePlaceholders = GetInitialSquarePlaceholders();
            // Values run from 1 to N in order, so variant v sits at index v-1; for example,
            // holding back 2 from {1,2,3,4} leaves {1,3,4}, and after the next draw, say 4, the
            // pool becomes {1,3,2}.
            squarePlaceholders.RemoveAt(lastPlaceholderVariant - 1);
            lastSquarePlaceholderVariant = lastPlaceholderVariant;
        }

        private static void ReinitializeRectanglePlaceholders(int lastPlaceholderVariant)
        {
            rectanglePlaceholders = GetInitialRectanglePlaceholders();
            rectanglePlaceholders.RemoveAt(lastPlaceholderVariant - 1);
            lastRectanglePlaceholderVariant = lastPlaceholderVariant;
        }

        private static List<int> GetInitialSquarePlaceholders() => new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
        private static List<int> GetInitialRectanglePlaceholders() => new List<int> { 1, 2, 3, 4 };
    }
}
