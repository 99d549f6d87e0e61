/*
 * Exposes the flow service's workflows as a bindable collection of WorkflowDM and turns the
 * service's notifications into display codes and localized messages. The constructor subscribes to
 * the service's Workflows change callback and its NotificationRaised event. GetWorkflowsAsync only
 * triggers the service fetch. Fetched data arrives later through Workflows_CollectionChanged,
 * which remaps the service list. IsBusy keeps fetches from overlapping, and Dispose detaches the
 * notification handler.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Flow;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using System.Collections.ObjectModel;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class WorkflowViewModel : ViewModelBase<FlowNotificationCodeDM>, IWorkflowViewModel, IDisposable
    {
        [ObservableProperty]
        private ObservableCollection<WorkflowDM> _workflows = new ObservableCollection<WorkflowDM>();

        private readonly IFlowService _flowService;
        private readonly IMapper _mapper;
        private bool disposed;

        public WorkflowViewModel(IFlowService flowService, IMapper mapper)
        {
            _flowService = flowService;
            _mapper = mapper;

            // Put registering the INotifyPropertyChanged in the constructor, not the backing property
            _flowService.RegisterPropertyChangedCallback(s => s.Workflows, Workflows_CollectionChanged);
            // Service errors reach the view model through this event rather than as exceptions
            // from GetWorkflowsAsync.
            _flowService.NotificationRaised += FlowService_NotificationRaised;
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless, so the handler is removed once.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                _flowService.NotificationRaised -= FlowService_NotificationRaised;
            }

            disposed = true;
        }

        /// <summary>
        /// Capture collection updates to the Workflows property
        /// </summary>
        private void Workflows_CollectionChanged()
        {
            // The collection is replaced rather than updated in place, so an order applied by
            // SortBy is lost on the next service update.
            Workflows = _mapper.Map<ObservableCollection<WorkflowDM>>(_flowService.Workflows);
            OnPropertyChanged(nameof(Workflows));
        }

        /// <summary>
        /// Every time we encounter a notification, map its code to a <see cref="FlowNotificationCodeDM"/> with a matching message.
        /// Raise that new notification along to the page that is utilizing this ViewModel.
        /// </summary>
        /// <param name="args">incoming Notification args from the service</param>
        private void FlowService_NotificationRaised(NotificationArgs<FlowNotificationCode, object>? args)
        {
            if (args == null) return;

            // Any code other than the two handled below keeps these defaults: GenericError with
            // the generic retrieval message.
            FlowNotificationCodeDM code = FlowNotificationCodeDM.GenericError;
            string message = Strings.RetrievingWorkflows;

            switch (args.Code)
            {
                case FlowNotificationCode.AuthorizationError:
                    code = FlowNotificationCodeDM.AuthorizationError;
                    message = Strings.FlowApiUnauthorized;
                    break;
                case FlowNotificationCode.NetworkError:
                    {
                        code = FlowNotificationCodeDM.NetworkError;
                        var details = args?.Payload as FlowNetworkErrorDetails;
                        // The status code is appended straight after the error text; if the
                        // payload is not FlowNetworkErrorDetails, only the text remains.
                        message = $"{Strings.FlowApiError}{details?.StatusCode}";
                        break;
                    }
                default:
                    break;
            }

            Console.WriteLine($"Problem retrieving Workflows: {code} {message}");
            // The service's severity is passed through unchanged; only the code and message are
            // translated.
            NotificationHelper.Raise(args.Severity, code, message);
        }

        #region Commands

        /// <summary>
        /// The generated command's CanExecute uses CanGetWorkflows, so it is disabled while a fetch
        /// runs.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanGetWorkflows))]
        protected async Task GetWorkflowsAsync()
        {
            // Also guards against re-entry when the method is called without going through the
            // command's CanExecute check.
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                await _flowService.GetWorkflowsAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Problem retrieving Workflows: " + ex.Message);
                NotificationHelper.Raise(Utility.Notification.NotificationSeverity.Error, FlowNotificationCodeDM.GenericError, Strings.RetrievingWorkflows);
            }
            finally
            {
                // Reset in finally so a failed fetch does not leave the command permanently
                // disabled.
                IsBusy = false;
            }
        }

        public void SortBy(SortOrder sortOrder)
        {
            // A new sorted collection is assigned so bindings see a property change; any other
            // SortOrder value leaves the collection as it is.
            if (sortOrder == SortOrder.Ascending)
            {
                Workflows = new ObservableCollection<WorkflowDM>(Workflows.OrderBy(x => x.Name));
            }
            else if (sortOrder == SortOrder.Descending)
            {
                Workflows = new ObservableCollection<WorkflowDM>(Workflows.OrderByDescending(x => x.Name));
            }
        }

        private bool CanGetWorkflows() => !IsBusy;

        #endregion
    }
}
