/*
 * Declares a view model with a read-only list of scheduled jobs and two settable inputs, a
 * FlowJobStatus filter and a date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IScheduledJobGroupViewModel : IViewModelBase, INotifyPropertyChanged
{
    List<ScheduledJobDM> Jobs { get; }
    FlowJobStatus Filter { get; set; }
    DateTime Date { get; set; }
}
