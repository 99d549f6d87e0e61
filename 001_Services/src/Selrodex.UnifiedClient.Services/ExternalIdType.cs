/*
 * External ID kinds; Microsoft, value 0, is the only member.
 */
namespace Selrodex.UnifiedClient.Services;

public enum ExternalIdType
{
    Microsoft,
}
