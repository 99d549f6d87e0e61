/*
 * Contract for one document source. Initialize takes an IBaseIdaDocumentSourceDM and returns an
 * IIdaDocumentSourceViewModel, so the call can be chained. It exposes IndexStatus and state flags,
 * CanDelete, CanSave and CanIndex checks, and matching delete, save and index commands.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Ida
{
    public interface IIdaDocumentSourceViewModel : IViewModelBase, INotifyPropertyChanged
    {
        IBaseIdaDocumentSourceDM Source { get; }
        public IdaDocumentSourceIndexStatusDM IndexStatus { get; }

        IIdaDocumentSourceViewModel Initialize(IBaseIdaDocumentSourceDM source);
        bool IsModified { get; }
        bool IsIndexing { get; }
        bool IsUsed { get; }
        bool IsNew { get; }

        bool CanDelete { get; }
        bool CanSave { get; }
        bool CanIndex { get; }

        IAsyncRelayCommand IndexCommand { get; }
        IAsyncRelayCommand DeleteCommand { get; }
        IAsyncRelayCommand SaveCommand { get; }
    }
}
