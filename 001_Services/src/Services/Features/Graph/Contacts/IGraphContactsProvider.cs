/*
 * Contacts provider contract with property-change notification and a constant APIName.
 */
using System.ComponentModel;

namespace Selrodex.UnifiedClient.Services;

public interface IGraphContactsProvider : IContactsProvider, INotifyPropertyChanged
{
    public const string APIName = "GRAPH_CONTACTS_API";
}
