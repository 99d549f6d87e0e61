/*
 * Wraps one contact in a value-type record for passing a selection.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models;

public readonly record struct SelectContactParameters(ContactDM Contact);
