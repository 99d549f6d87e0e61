using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using BaseCall = Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.ViewModels.DebugViewModels
{
    public partial class MultiParticipantCommunicationViewModel : ObservableObject, IMultiParticipantCommunicationViewModel
    {
        /// <summary>
        /// The contact service.
        /// </summary>
        private readonly IContactsServiceSingleton _contactsServiceSingleton;

        /// <summary>
        /// The contacts service.
        /// This has to be in sync with the service in the contact service singleton.
        /// </summary>
        private IContactsService _contactsService;

        /// <summary>
        /// The call service.
        /// </summary>
        private readonly ICallService _callService;

        /// <summary>
        /// The auth service.
        /// </summary>
        private readonly IAuthService _authService;

        /// <summary>
        /// The searchable contacts.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ContactDM> searchableContacts = new ObservableCollection<ContactDM>();

        /// <summary>
        /// The selected contacts.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ContactDM> selectedContacts = new ObservableCollection<ContactDM>();

        /// <summary>
        /// The registration state.
        /// </summary>
        [NotifyCanExecuteChangedFor(nameof(StartCallCommand))]
        [ObservableProperty]
        private Models.Call.RegistrationState registrationState;

        /// <summary>
        /// The contacts from the contact service.
        /// </summary>
        private List<ContactDM> contacts = new List<ContactDM>();

        /// <summary>
        /// Mapper.
        /// </summary>
        private readonly IMapper _mapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiParticipantCommunicationViewModel"/> class.
        /// </summary>
        /// <param name="contactsServiceSingleton">The contact service singleton.</param>
        /// <param name="callService">The call service.</param>
        /// <param name="authService">The auth service.</param>
        /// <param name="mapper">The mapper.</param>
        public MultiParticipantCommunicationViewModel(
            IContactsServiceSingleton contactsServiceSingleton,
            ICallService callService,
            IAuthService authService,
            IMapper mapper)
        {
            _contactsServiceSingleton = contactsServiceSingleton;
            _contactsService = contactsServiceSingleton.Instance;
            _callService = callService;
            _authService = authService;
            _mapper = mapper;

            _callService.RegisterPropertyChangedCallback(nameof(ICallService.RegistrationState), HandleRegistrationStateChanged);
            _contactsServiceSingleton.InstanceChanged += (s, e) =>
            {
                RegisterContactsServiceEvents(initialization: false);
            };
            RegisterContactsServiceEvents(initialization: true);
        }

        /// <summary>
        /// Registers for Contacts Service events.
        /// </summary>
        /// <param name="initialization">Whether this is called from the constructor.</param>
        private void RegisterContactsServiceEvents(bool initialization)
        {
            if (!initialization)
            {
                _contactsService.RemovePropertyChangedCallback(nameof(IContactsService.AllContacts), HandleContactsServiceContactsChanged);

                _contactsService = _contactsServiceSingleton.Instance;
            }

            _contactsService.RegisterPropertyChangedCallback(nameof(IContactsService.AllContacts), HandleContactsServiceContactsChanged);
        }

        /// <summary>
        /// Handle the registration status changes.
        /// </summary>
        private void HandleRegistrationStateChanged()
        {
            RegistrationState = _mapper.Map<Models.Call.RegistrationState>(_callService.RegistrationState);
        }

        /// <summary>
        /// Handle the changes to all contacts.
        /// </summary>
        private void HandleContactsServiceContactsChanged()
        {
            contacts.Clear();
            _contactsService.AllContacts.ToList().ForEach(c =>
            {
                if (c.UserId != _authService.User?.UserId)
                {
                    var contact = _mapper.Map<Contact, ContactDM>(c);
                    contacts.Add(contact);
                }
            });

            SearchableContacts = new ObservableCollection<ContactDM>(contacts.Where(c => !CollectionContainsContact(SelectedContacts, c)));
        }

        /// <summary>
        /// Add a contact to selected contacts.
        /// </summary>
        /// <param name="contact">The contact to add.</param>
        /// <returns>A task to await.</returns>
        [RelayCommand]
        public Task AddContactAsync(ContactDM contact)
        {
            if (contact != null)
            {
                SelectedContacts.Add(contact);
                SearchableContacts.Remove(contact);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Remove a contact from the selected contacts.
        /// </summary>
        /// <param name="contact">The selected contact to remove.</param>
        /// <returns>A task to await.</returns>
        [RelayCommand]
        public Task RemoveContactAsync(ContactDM contact)
        {
            var toRemove = SelectedContacts.FirstOrDefault(c =>
            {
                return string.Equals(c.UserPrincipalName, contact.UserPrincipalName, StringComparison.OrdinalIgnoreCase) && string.Equals(c.Name, contact.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(c.AcsId, contact.AcsId, StringComparison.OrdinalIgnoreCase);
            });

            if (toRemove != null)
            {
                SelectedContacts.Remove(toRemove);

                SearchableContacts = new ObservableCollection<ContactDM>(contacts.Where(c => !CollectionContainsContact(SelectedContacts, c)));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Start a call.
        /// </summary>
        /// <param name="withVideo">Whether the call is a video call.</param>
        /// <returns>A task to await.</returns>
        [RelayCommand(CanExecute = nameof(CanStartCall))]
        public async Task StartCallAsync(bool withVideo)
        {
            List<string> userIds = new List<string>();

            foreach (var selectedContact in SelectedContacts)
            {
                userIds.Add(selectedContact.AcsId);
            }

            await _callService.StartCallAsync(userIds, withVideo);
        }

        /// <summary>
        /// Clear the selected contacts and repopulate the contacts from the contacts service.
        /// </summary>
        /// <returns>A task to await.</returns>
        [RelayCommand]
        public Task ClearSelectedContactsAsync()
        {
            contacts.Clear();
            _contactsService.AllContacts.ToList().ForEach(c =>
            {
                if (c.UserId != _authService.User?.UserId)
                {
                    var contact = _mapper.Map<Contact, ContactDM>(c);
                    contacts.Add(contact);
                }
            });

            SearchableContacts = new ObservableCollection<ContactDM>(contacts);
            SelectedContacts.Clear();

            return Task.CompletedTask;
        }

        /// <summary>
        /// If a collection contains a contact.
        /// </summary>
        /// <param name="collection">The collection to search.</param>
        /// <param name="contact">The contact to search for.</param>
        /// <returns>If the collection contains the contact.</returns>
        private bool CollectionContainsContact(IEnumerable<ContactDM> collection, ContactDM contact)
        {
            return collection.Any(c => c.Name == contact.Name && c.UserPrincipalName == contact.UserPrincipalName && c.AcsId == contact.AcsId);
        }

        /// <summary>
        /// Can the call be started?
        /// </summary>
        /// <param name="withVideo">With video call bool (required for command binding)</param>
        /// <returns>Whether the call can be started.</returns>
        private bool CanStartCall(bool withVideo)
        {
            return RegistrationState == Models.Call.RegistrationState.Registered && !_callService.IsCallActive && !_callService.IsIncomingActive;
        }
    }
}
