/*
 * Presents one feedback search result for display. The Initialize command copies the title,
 * content, tags and icon into observable properties, builds call metadata through a JSON round
 * trip, and picks a content label from the document type. AuthorContact and SharedWithContacts are
 * computed on each read by matching stored user IDs against the contacts service's AllContacts.
 * Change notices for those two properties are raised whenever AllContacts changes and at the end
 * of Initialize, so bindings read them again. Dispose removes the AllContacts callback.
 */
using System.ComponentModel;
using System.Text.Json;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class IdaFeedbackContentViewModel : ViewModelBase, IIdaFeedbackContentViewModel, IDisposable
    {
        private readonly IContactsService _contactsService;
        private readonly IMapper _mapper;

        /// <summary>
        /// Kept so the computed contact properties can resolve IDs; before Initialize runs it is
        /// null, so AuthorContact is null and SharedWithContacts is empty.
        /// </summary>
        private IdaFeedbackSearchResultDM? _idaFeedbackSearchResultDM;
        bool _disposed = false;

        [ObservableProperty]
        private string _title = string.Empty;

        [ObservableProperty]
        private string _contentLabel = string.Empty;

        [ObservableProperty]
        private IEnumerable<string> _content = Array.Empty<string>();

        [ObservableProperty]
        private IEnumerable<string> _tags = Array.Empty<string>();

        [ObservableProperty]
        private IIdaFeedbackMetadataDM _metadata = new IdaFeedbackMetadataDM();

        [ObservableProperty]
        private string _typeIcon = string.Empty;

        public IdaFeedbackContentViewModel(IContactsServiceSingleton contactsService, IMapper mapper)
        {
            // The same Instance is used for lookups, subscribing and, in Dispose, unsubscribing,
            // so the callback is removed from the object it was added to.
            _contactsService = contactsService.Instance;
            _mapper = mapper;
            ((INotifyPropertyChanged)_contactsService).RegisterPropertyChangedCallback(nameof(IContactsService.AllContacts), HandleContactsServiceContactsChanged);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool disposing)
        {
            // Later Dispose calls return here, so the callback is removed at most once.
            if (_disposed) { return; }

            if (disposing)
            {
                ((INotifyPropertyChanged)_contactsService).RemovePropertyChangedCallback(nameof(IContactsService.AllContacts), HandleContactsServiceContactsChanged);
            }
            _disposed = true;
        }

        /// <summary>
        /// Null or empty AuthorId gives null with no lookup; otherwise the first contact whose
        /// UserId matches is mapped.
        /// </summary>
        public ContactDM? AuthorContact => string.IsNullOrEmpty(_idaFeedbackSearchResultDM?.AuthorId) ? null : 
            _mapper.Map<ContactDM>(_contactsService.AllContacts.FirstOrDefault(x => x.UserId == _idaFeedbackSearchResultDM?.AuthorId));

        /// <summary>
        /// Each shared ID is looked up separately, and the null filter drops results that mapped to
        /// null, so the list can be shorter than SharedWithIds.
        /// </summary>
        public IEnumerable<ContactDM> SharedWithContacts => (_idaFeedbackSearchResultDM?.SharedWithIds ?? Array.Empty<string>()).Select(x => 
                _mapper.Map<ContactDM>(_contactsService.AllContacts.FirstOrDefault(contact => contact.UserId == x))).Where(x => x != null);

        [RelayCommand]
        private void Initialize(IdaFeedbackSearchResultDM idaFeedbackSearchResultDM)
        {
            _idaFeedbackSearchResultDM = idaFeedbackSearchResultDM;
            Content = idaFeedbackSearchResultDM.Content;
            Title = idaFeedbackSearchResultDM.Title;
            Tags = idaFeedbackSearchResultDM.Tags;
            TypeIcon = idaFeedbackSearchResultDM.GetIcon();
            Metadata = GetMetadata(idaFeedbackSearchResultDM.Metadata);
            ContentLabel = GetContentLabel(idaFeedbackSearchResultDM.Type);
            // Raised by hand because a new result changes the IDs the contact getters resolve,
            // even when AllContacts itself is unchanged.
            HandleContactsServiceContactsChanged();
        }

        private string GetContentLabel(DocumentTypeDM? typeDM)
        {
            // A null type, Image and any unlisted value all give the generic Content label; only
            // Call and Collection get their own text.
            if (typeDM == null) { return Strings.Content; }

            return typeDM switch 
            {
                DocumentTypeDM.Call => Strings.EndOfCallNotes,
                DocumentTypeDM.Image => Strings.Content,
                DocumentTypeDM.Collection => Strings.Description,
                _ => Strings.Content
            };
        }

        /// <summary>
        /// Whatever runtime type the metadata has, serializing and then deserializing it as
        /// IdaFeedbackCallMetadataDM reads in the fields whose JSON names match.
        /// </summary>
        private IIdaFeedbackMetadataDM GetMetadata(object? metadata)
        {
            if (metadata != null)
            {
                // Any serialization or deserialization exception is swallowed and falls through to
                // the default metadata.
                try
                {
                    var json = JsonSerializer.Serialize(metadata);
                    var metaDataDM = JsonSerializer.Deserialize<IdaFeedbackCallMetadataDM>(json);
                    if (metaDataDM != null)
                    {
                        return metaDataDM;
                    }
                }
                catch { }
            }
            // Reached for null input, for JSON that deserializes to null, or after an exception.
            return new IdaFeedbackMetadataDM();
        }

        private void HandleContactsServiceContactsChanged()
        {
            // No data changes here; raising these names only makes bindings call the computed
            // getters again.
            OnPropertyChanged(nameof(SharedWithContacts));
            OnPropertyChanged(nameof(AuthorContact));
        }
    }
}
