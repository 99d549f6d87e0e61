#region Supporting Namespaces
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Extensions;
using AutoMapper;

#endregion Supporting Namespaces

namespace Selrodex.UnifiedClient.ViewModels
{
    /// <summary>
    /// Provide a view model for a sheduled job group as displayed on the sheduled job browser and menus.
    ///
    /// This class provides a scheduled job collection for display on the application UI.
    ///
    /// The data model shall be filtered per the page's setting
    /// for job display. This allows programmers to present different collections
    /// of sheduled job objects
    /// on different pages a the client application per the page's intended context.
    ///
    /// </summary>    
    public partial class ScheduledJobGroupViewModel : ViewModelBase,
        IScheduledJobGroupViewModel, IDisposable
    {
        #region ctors
        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduledJobGroupViewModel"/> class.
        /// </summary>
        public ScheduledJobGroupViewModel(
            IFlowService flowService, IMapper mapper)
        {
            _flowService = flowService;
            _mapper = mapper;

            ((INotifyPropertyChanged)_flowService).RegisterPropertyChangedCallback(nameof(_flowService.Jobs), HandleJobsChanged);

            PropertyChanged += this.HandlePropertyChanged;

            _flowService.GetJobsAsync();

        }

        #endregion ctors

        #region Functions
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    ((INotifyPropertyChanged)_flowService).RemovePropertyChangedCallback(nameof(_flowService.Jobs), HandleJobsChanged);
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handles the property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void HandlePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Jobs))
            {
                FilterJobs();
            }
        }

        /// <summary>
        /// Handles the changes to the Jobs and filters the result.
        /// </summary>
        private void HandleJobsChanged()
        {
            FilterJobs();
        }

        private void FilterJobs()
        {
            var inJobs = this._mapper.Map<List<ScheduledJobDM>>(this._flowService.Jobs);
            Jobs.Clear();

            this.OnPropertyChanged(nameof(Jobs));
            var j = new List<ScheduledJobDM>();
            foreach (var job in inJobs.Where(j => (Filter & j.JobStatus) != 0 && j.JobScheduledDate.Date <= Date))
            {
                j.Add(job);
            }

            Jobs = j;
        }



        #endregion Functions

        #region Data Members
        private bool _disposed = false;
        /// <summary>
        /// Gets / sets the scheduled job collection used by the view.
        /// </summary>
        [ObservableProperty]
        private List<ScheduledJobDM> _jobs = new List<ScheduledJobDM>();
        private readonly IFlowService _flowService;
        private readonly IMapper _mapper;

        /// <summary>
        /// Gets / Sets the filter flags to use when filtering the visible jobs.
        /// </summary>
        [ObservableProperty]
        private FlowJobStatus _filter;

        /// <summary>
        /// Gets / Sets the value in the date component of this
        /// date to use when filtering the visible jobs.
        /// </summary>
        [ObservableProperty]
        private DateTime _date = DateTime.Today;


        #endregion Data Members
    }
}
