/*
 * Content kinds to search; Files and Calls are aliases of File and Call.
 */
namespace Selrodex.UnifiedClient.Services.Models.Content;

public enum ContentSearchTypes
{
    File,
    Call,
    Files = File,
    Calls = Call,
}
