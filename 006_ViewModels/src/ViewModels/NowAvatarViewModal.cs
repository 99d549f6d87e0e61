/*
 * Holds the contact and calendar person shown in an avatar and fills in their profile pictures
 * when the messenger delivers a matching image message. The registration made in the constructor
 * is removed by Dispose, and the disposed flag makes repeat calls do nothing.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;
public partial class NowAvatarViewModel : ViewModelBase, INowAvatarViewModel
{
    private readonly IMessengerService _messengerService;
    private bool _disposed;

    [ObservableProperty]
    private ContactDM _contact = new ContactDM();

    [ObservableProperty]
    private CalendarPersonDM _calendarPerson = new CalendarPersonDM();

    public NowAvatarViewModel(IMessengerService messengerService)
    {
        _messengerService = messengerService;
        RegisterEvents();
    }

    private void RegisterEvents()
    {
        _messengerService.Register<ImageMessage>(this, HandleImageMessage);
    }

    ~NowAvatarViewModel()
    {
        // The finalizer passes false, so it leaves the messenger alone, and unregistering happens
        // only through an explicit Dispose.
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        if (disposing)
        {
            _messengerService.Unregister<ImageMessage>(this);
        }

        _disposed = true;
    }

    private void HandleImageMessage(object sender, ImageMessage message)
    {
        if (message.Type == ImageMessageType.GotProfilePicture)
        {
            // The contact is matched by exact user principal name and takes precedence, and the
            // calendar person is checked only when the contact does not match, using a
            // case-insensitive email comparison.
            if (Contact is not null && !string.IsNullOrEmpty(Contact.UserPrincipalName) && (Contact.UserPrincipalName == message.Item.Id))
            {
                Contact.ProfilePicture = message.Item.Image;
                // The picture is set on the existing object, so the change is raised by hand to
                // make bindings re-read the property.
                OnPropertyChanged(nameof(Contact));
            }
            else if (CalendarPerson is not null && CalendarPerson.Email.Equals(message.Item.Id, StringComparison.OrdinalIgnoreCase))
            {
                CalendarPerson.ProfilePicture = message.Item.Image;
                OnPropertyChanged(nameof(CalendarPerson));
            }
        }
    }
}
