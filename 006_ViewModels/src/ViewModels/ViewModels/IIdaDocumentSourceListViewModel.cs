/*
 * Document source list contract: the sources as IBaseIdaDocumentSourceDM, a flag for showing a new
 * source, and synchronous commands that add SharePoint or Blob sources.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IIdaDocumentSourceListViewModel : IViewModelBase
{
    IList<IBaseIdaDocumentSourceDM> Sources { get; }
    bool ShowNewSource { get; }
    IRelayCommand AddSharePointSourceCommand { get; }
    IRelayCommand AddBlobSourceCommand { get; }
}
