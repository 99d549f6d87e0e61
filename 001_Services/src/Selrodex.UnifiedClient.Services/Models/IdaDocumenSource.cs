/*
 * Bm25Options holds B and K1, which default to 0.75 and 1.2, and compares by value. Two instances
 * are equal exactly when both numbers match, and the hash combines the same two numbers so equal
 * instances hash alike.
 */
using Microsoft.IdentityModel.Tokens;

namespace Selrodex.UnifiedClient.Services.Models;

public sealed class Bm25Options
{
    public double B { get; set; } = 0.75;
    public double K1 { get; set; } = 1.2;

    public override bool Equals(object? obj)
    {
        return obj is Bm25Options options &&
               B == options.B &&
               K1 == options.K1;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(B, K1);
    }
}
