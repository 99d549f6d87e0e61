using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.ViewModels.Models;
namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public partial class ShareKnowledgeCollectionViewModel : BaseKnowledgeCollectionViewModel, IShareKnowledgeCollectionViewModel
    {
        #region PROPERTIES

        /// <summary>
        /// Gets or sets a value indicating whether the current knowledge collection is updating its shared with list.
        /// </summary>
        [ObservableProperty]
        private bool _isUpdatingSharedWith;

        /// <summary>
        /// Gets or sets the contact of the user who owns this knowledge collection and has full control of it.
        /// </summary>
        [ObservableProperty]
        private ContactDM _author;

        #endregion PROPERTIES
        // Services
        readonly IContactsServiceSingleton _contactsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShareKnowledgeCollectionViewModel"/> class.
        /// </summary>
        /// <param name="knowledgeCollectionService">The KnowledgeCollection service.</param>
        /// <param name="authService">The auth service.</param>
        /// <param name="mapper">The mapper service.</param>
        /// <param name="contactsService">The contacts service.</param>
        public ShareKnowledgeCollectionViewModel(IKnowledgeCollectionService knowledgeCollectionService, IAuthService authService, IMapper mapper, IContactsServiceSingleton contactsService)
            : base(knowledgeCollectionService, authService, mapper)
        {
            _contactsService = contactsService;
        }

        #region PROPERTIES

        /// <summary>
        /// Gets or sets the selected contacts.
        /// </summary>
        [ObservableProperty]
        private List<ContactDM> _selectedContacts = new List<ContactDM>();

        #endregion PROPERTIES

        #region COMMANDS

        /// <summary>
        /// Shares the KnowledgeCollection with the SelectedContacts.
        /// </summary>
        /// <returns>The task that represents the asynchronous operation.</returns>
        [RelayCommand(CanExecute = nameof(CanUpdateSharedWith))]
        protected async Task UpdateSharedWithAsync()
        {
            try
            {
                if (IsUpdatingSharedWith)
                {
                    return;
                }

                IsUpdatingSharedWith = true;

                if (CurrentKnowledgeCollection != null)
                {
                    var selectedContactIds = SelectedContacts.Select(c => c.UserId).ToList();
                    if (!await _knowledgeCollectionService.ShareCollectionAsync(CurrentKnowledgeCollection.Id, selectedContactIds))
                    {
                        Services.Models.KnowledgeCollection.KnowledgeCollection? serviceModelOfCurrentCollection = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(collection => collection.Id == CurrentKnowledgeCollection.Id);
                        CurrentKnowledgeCollection = _mapper.Map<KnowledgeCollectionDM>(serviceModelOfCurrentCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception source: {0}", ex.Source);
                if (CurrentKnowledgeCollection != null)
                {
                    Services.Models.KnowledgeCollection.KnowledgeCollection? serviceModelOfCurrentCollection = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(collection => collection.Id == CurrentKnowledgeCollection.Id);
                    CurrentKnowledgeCollection = _mapper.Map<KnowledgeCollectionDM>(serviceModelOfCurrentCollection);
                }
            }
            finally
            {
                IsUpdatingSharedWith = false;
            }
        }

        /// <summary>
        /// Resets the selection.
        /// </summary>
        [RelayCommand]
        protected void Reset()
        {
            OnCurrentKnowledgeCollectionChanged();
        }

        #endregion COMMANDS

        #region OTHER METHODS

        /// <summary>
        /// Updates the contact information of the KnowledgeCollection.
        /// </summary>
        protected override void OnCurrentKnowledgeCollectionChanged()
        {
            Author = FindContact(CurrentKnowledgeCollection?.AuthorId);
            UpdateCurrentKnowledgeCollectionSharedWithContacts();
        }

        /// <summary>
        /// Updates the contact information of the Knowledge Collection.
        /// </summary>
        private void UpdateCurrentKnowledgeCollectionSharedWithContacts()
        {
            SelectedContacts.Clear();
            foreach (string id in CurrentKnowledgeCollection?.SharedWith ?? new List<string>())
            {
                if (!string.IsNullOrEmpty(id))
                {
                    var contactSerivceModel = _contactsService.Instance.FindContactByUserId(id);
                    if (contactSerivceModel is not null)
                    {
                        SelectedContacts.Add(_mapper.Map<ContactDM>(contactSerivceModel));
                    }
                }
            }

            // Sorts SelectedContacts by Contact's full name
            SelectedContacts = SelectedContacts.OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Finds a contact.
        /// </summary>
        /// <param name="id">ID of the contact</param>
        /// <returns>The found contact.</returns>
        private ContactDM FindContact(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                var contact = _contactsService.Instance.FindContactByUserId(id);

                if (contact is null)
                {
                    contact = _contactsService.Instance.FindContactById(id);
                }

                if (contact is null && this.CurrentKnowledgeCollection is not null)
                {
                    contact = new Services.Models.Contacts.Contact { DisplayName = CurrentKnowledgeCollection.Author, UserPrincipalName = CurrentKnowledgeCollection.Author };
                }

                if (contact is not null)
                {
                    return _mapper.Map<Services.Models.Contacts.Contact, ContactDM>(contact);
                }
            }

            return null;
        }

        private bool CanUpdateSharedWith()
        {
            return !IsBusy && IsAuthor;
        }

        #endregion OTHER METHODS
    }
}
