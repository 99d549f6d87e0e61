/*
 * Declares a view model holding one contact and one calendar person, both settable and observable
 * through PropertyChanged.
 */
using Selrodex.UnifiedClient.ViewModels;
using System.ComponentModel;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface INowAvatarViewModel : IViewModelBase, INotifyPropertyChanged
{
    ContactDM Contact { get; set; }
    CalendarPersonDM CalendarPerson { get; set; }
}
