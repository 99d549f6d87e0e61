/*
 * Holds the two BM25 ranking parameters for the view layer, with value equality over both. The
 * static converters turn it into the service model and back, and return null for null input.
 */
using System;
using Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.ViewModels
{
    public sealed class Bm25OptionsDM
    {
        /// <summary>
        /// These defaults apply only to instances created directly; both converters overwrite B and
        /// K1 from the source.
        /// </summary>
        public double B { get; set; } = 0.75;
        public double K1 { get; set; } = 1.2;

        /// <summary>
        /// Doubles are compared with ==, so the values must match exactly.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is Bm25OptionsDM options &&
                   B == options.B &&
                   K1 == options.K1;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(B, K1);
        }

        public static Bm25OptionsDM? FromBm25Options(Bm25Options? source)
        {
            if (source is null)
            {
                return null;
            }

            return new Bm25OptionsDM()
            {
                B = source.B,
                K1 = source.K1,
            };
        }

        public static Bm25Options? ToBm25Options(Bm25OptionsDM? source)
        {
            if (source is null)
            {
                return null;
            }

            return new Bm25Options()
            {
                B = source.B,
                K1 = source.K1,
            };
        }
    }
}
