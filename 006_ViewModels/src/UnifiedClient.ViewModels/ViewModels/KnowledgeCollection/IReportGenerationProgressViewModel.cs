/*
 * Declares only a read-only flag showing whether report processing is running.
 */
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IReportGenerationProgressViewModel : IViewModelBase, INotifyPropertyChanged
{
    public bool ProcessingInProgress { get; }
}
