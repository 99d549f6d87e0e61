using Selrodex.UnifiedClient.ViewModels.DebugViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using System.Threading;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents
{
	/// <summary>
	/// Provides a dialog interface for initiating and managing a multi-participant communication session, including contact
	/// selection, start video call and display of currently selected contacts.
	/// </summary>
	/// <remarks>This dialog enables users to search for contacts, add or remove them from the selection, and
	/// start either a video or audio only call with the selected participants. It is intended for use in scenarios where
	/// group communication features are required. The component manages its own lifecycle and responds to user actions to
	/// update the selection and communication state accordingly.</remarks>
	public partial class MultiParticipantCommunicationDialog : Components.NowComponent, IDisposable
	{
		[CascadingParameter] private MudDialogInstance? MudDialog { get; set; }

		[Inject] private IMultiParticipantCommunicationViewModel multiParticipantCommunicationViewModel { get; set; } = default!;
		[Inject] private IJSRuntime JS { get; set; } = default!;

		private string maxCollectionHeight = string.Empty;
		private MudAutocomplete<ContactDM> contactAutoComplete = default!;

		protected override void OnInitialized()
		{
			InitializeTracking(root: "debugComponents", components: ["multiParticipantDialog"]);
			SetBindingContext(multiParticipantCommunicationViewModel);
		}

		/// <summary>
		/// Releases all resources used by the current instance of the class.
		/// </summary>
		/// <remarks>Call this method when the instance is no longer needed to ensure that unmanaged
		/// resources are properly released. After calling Dispose, do not use the instance, as its behavior is
		/// undefined once disposed.</remarks>
		public new void Dispose()
		{
			base.Dispose();
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			int topOfHeader = await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("selectedContactsPaper"));
			if (firstRender)
			{
				maxCollectionHeight = $"calc(100vh - {topOfHeader}px)";
				StateHasChanged();
			}
		}

		private Task<IEnumerable<ContactDM>> ContactSearch(string searchString, CancellationToken cancellationToken)
		{
			IEnumerable<ContactDM> result;

			if (string.IsNullOrEmpty(searchString))
			{
				result = multiParticipantCommunicationViewModel.SearchableContacts;
			}
			else
			{
				searchString = searchString.ToLower();
				result = multiParticipantCommunicationViewModel.SearchableContacts
					.Where(c =>
					(c.UserPrincipalName != null && c.UserPrincipalName.ToLower().Contains(searchString)) ||
					(c.Name != null && c.Name.ToLower().Contains(searchString)));
			}

			return Task.FromResult(result);
		}

		private string ContactToString(ContactDM? contact)
		{
			if (contact == null)
			{
				return string.Empty;
			}

			return contact.Name;
		}

		private async Task ValueChangedAsync(ContactDM selectedContact)
		{
			multiParticipantCommunicationViewModel.AddContactCommand.Execute(selectedContact);
			await contactAutoComplete.ClearAsync();
		}

		private void Cancel()
		{
			multiParticipantCommunicationViewModel.ClearSelectedContactsCommand.Execute(null);
			MudDialog?.Cancel();
		}

		private void OnCallButtonClicked(bool withVideo)
		{
			multiParticipantCommunicationViewModel.StartCallCommand.Execute(withVideo);
			Cancel();
		}

		private void RemoveSelectedContact(ContactDM contact)
		{
			multiParticipantCommunicationViewModel.RemoveContactCommand.Execute(contact);
		}

		private bool CanStartNewGroupCall(bool withVideo)
		{
			return multiParticipantCommunicationViewModel.StartCallCommand.CanExecute(withVideo) && multiParticipantCommunicationViewModel.SelectedContacts.Count > 0;
		}
	}
}
