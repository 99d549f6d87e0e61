/*
 * Queries Microsoft Graph for Entra groups assigned to an application, the enabled users with mail
 * in a group, and a paged user search within a group. Requests for group members go through a
 * Graph client chosen per call by the caller's granted scopes, and the others go through the
 * injected HTTP provider. The search keeps the next-page URL in instance state.
 * SearchGroupUsersAsync must therefore run before SearchGroupUsersNextPageAsync on the same
 * instance. Failures are logged and turned into empty or null results rather than thrown.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models.Graph;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Http.Json;
using Contact = Selrodex.UnifiedClient.Services.Models.Contacts.Contact;

namespace Selrodex.UnifiedClient.Services.Services.Graph;

public class GraphGroupWebProvider(ILogger<GraphGroupWebProvider> logger, IHttpProvider graphHttpProvider, IGraphServiceClientFactory gscf, IIdentityService identityService) : IGraphGroupWebProvider
{
	private readonly ILogger _logger = logger;
	private readonly IHttpProvider _graphHttpProvider = graphHttpProvider;
	private readonly GraphServiceClient _graphUserClient = gscf.GetClient(IGraphServiceClientFactory.ClientType.UserCredential);
	private readonly GraphServiceClient _graphAppClient = gscf.GetClient(IGraphServiceClientFactory.ClientType.ClientCredendial);
	private readonly IIdentityService _identityService = identityService;
	/// <summary>
	/// Uses the user-credential client when the Microsoft identity holds GroupMember.Read.All,
	/// otherwise the app-credential client; it is evaluated again on every access.
	/// </summary>
	private GraphServiceClient Gsc
	{
		get
		{
			var gsc = _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, ["GroupMember.Read.All"]) ? _graphUserClient : _graphAppClient;
			return gsc;
		}
	}

	/// <summary>
	/// Relative path and query of the next search page; it is null when there is no further page.
	/// </summary>
	private string? _nextSearchRequestUrl = null;

	/// <summary>
	/// Reads the service principal's app role assignments and keeps only those whose principal is a
	/// group. Any failure yields whatever groups were collected before it.
	/// </summary>
	public async Task<List<EntraGroup>> GetGroupsForApplicationAsync(string applicationId)
	{

		List<EntraGroup> groups = [];
		try
		{
			var request = new HttpRequestMessage(HttpMethod.Get, $"v1.0/servicePrincipals(appId='{applicationId}')/appRoleAssignedTo")
			{
				Headers = { { "Accept", "application/json" } }
			};

			using var response = await _graphHttpProvider.SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None);
			var responseString = response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : string.Empty;
			// On a failed status the response string is empty, so JObject.Parse throws and the
			// catch returns an empty list.
			var valueString = JObject.Parse(responseString).GetValue("value")?.ToString() ?? string.Empty;
			if (valueString != null)
			{
				var appRoleAssignments = JsonConvert.DeserializeObject<List<AppRoleAssignment>>(valueString);
				if (appRoleAssignments != null)
				{
					foreach (var appRoleAssignment in appRoleAssignments)
					{
						if (appRoleAssignment.PrincipalType == "Group")
						{
							// A missing PrincipalId is replaced by a freshly generated GUID, so
							// such a group gets a different id on each call.
							groups.Add(new EntraGroup
							{
								ExternalGroupId = appRoleAssignment.PrincipalId?.ToString() ?? Guid.NewGuid().ToString(),
								DisplayName = appRoleAssignment.PrincipalDisplayName
							});
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "GetGroupsForApplication exception: {Message}", ex.Message);
		}

		return groups;
	}

	/// <summary>
	/// Returns only the first page Graph sends. It returns null on any failure, including a
	/// non-success status.
	/// </summary>
	public async Task<GraphGroupUsersResult?> GetUsersForGroupAsync(string groupId, CancellationToken cancellationToken = default)
	{
		try
		{
			var url = $"v1.0/groups/{groupId}/transitivemembers/microsoft.graph.user" +
					  $"?$filter=accountEnabled eq true and mail ne null" +
					  $"&$select=id,displayName,givenName,surName,mail,userPrincipalName&$orderby=displayName&$count=true";

			// The ConsistencyLevel header accompanies the $count and $orderby advanced query on
			// transitive members.
			var request = new HttpRequestMessage(HttpMethod.Get, url)
			{
				Headers = { 
					{ "Accept", "application/json" },
					{ "ConsistencyLevel", "eventual" }
				}
			};

			await Gsc.AuthenticationProvider.AuthenticateRequestAsync(request);
			var response = await Gsc.HttpProvider.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
			response.EnsureSuccessStatusCode();

			return await response.Content.ReadFromJsonAsync<GraphGroupUsersResult>(cancellationToken: cancellationToken);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "GetUsersForGroupAsync exception: {Message}", ex.Message);
		}
		return null;
	}

	/// <summary>
	/// Follows every page of each group and merges the ids into one list without duplicates. Any
	/// failure discards everything and returns null.
	/// </summary>
	public async Task<List<string>?> GetUserIdsForGroupsAsync(List<string> groupIds, CancellationToken cancellationToken = default)
	{
		try
		{
			IEnumerable<string> userIds = [];
			foreach (var groupId in groupIds)
			{
				string? url = $"v1.0/groups/{groupId}/transitivemembers/microsoft.graph.user" +
						  $"?$filter=accountEnabled eq true and mail ne null" +
						  $"&$select=id&$orderby=displayName&$count=true";

				while (!string.IsNullOrEmpty(url))
				{
					var request = new HttpRequestMessage(HttpMethod.Get, url)
					{
						Headers = {
							{ "Accept", "application/json" },
							{ "ConsistencyLevel", "eventual" }
						}
					};

					await Gsc.AuthenticationProvider.AuthenticateRequestAsync(request);
					var response = await Gsc.HttpProvider.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
					response.EnsureSuccessStatusCode();

					var users = await response.Content.ReadFromJsonAsync<GraphGroupUsersResult>(cancellationToken: cancellationToken);
					url = null;
					if (users != null)
					{
						// Union drops ids already seen, so a user in two groups appears once; it
						// is evaluated lazily at ToList.
						userIds = userIds.Union(users.Value.Select(u => u.Id));
						if (!string.IsNullOrEmpty(users.NextLink))
						{
							// The absolute next link is reduced to a path relative to the client's
							// base address, e.g. "/v1.0/groups/g/...?$skiptoken=t" becomes
							// "v1.0/groups/g/...?$skiptoken=t".
							url = new Uri(users.NextLink).PathAndQuery.TrimStart('/');
						}
					}
				}
			}
			return userIds.ToList();
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "GetUserIdsForGroupsAsync exception: {Message}", ex.Message);
		}
		return null;
	}

	public async Task<List<Contact>> SearchGroupUsersAsync(string groupId, string searchText, int pageSize, CancellationToken cancellationToken)
	{
		List<Contact> searchResults = [];
		// Cleared first so a failed search leaves no next page from an earlier search.
		_nextSearchRequestUrl = null;

		// Single quotes are doubled for the OData literal before URI escaping, e.g. "O'Brien"
		// becomes "O''Brien" and then is percent-encoded.
		string safeSearchText = Uri.EscapeDataString((searchText ?? string.Empty).Replace("'", "''"));
		string accountIsEnabled = "accountEnabled eq true and mail ne null";
		string searchTerm = $"and (startswith(displayName, '{safeSearchText}') or startswith(givenName, '{safeSearchText}') or startswith(surname, '{safeSearchText}'))";
		// With empty search text only the enabled-with-mail filter applies, which lists all such
		// members.
		string term = string.IsNullOrEmpty(searchText) ? accountIsEnabled : $"{accountIsEnabled} {searchTerm}";

		try
		{
			var url = $"v1.0/groups/{groupId}/transitivemembers/microsoft.graph.user" +
					  $"?$filter={term}" +
					  $"&$select=id,displayName,userPrincipalName" +
					  $"&$top={pageSize}" +
					  $"&$orderby=displayName" +
					  $"&$count=true";

			var request = new HttpRequestMessage(HttpMethod.Get, url)
			{
				Headers = { { "Accept", "application/json" }, { "ConsistencyLevel", "eventual" } }
			};

			await Gsc.AuthenticationProvider.AuthenticateRequestAsync(request);
			var response = await Gsc.HttpProvider.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
			response.EnsureSuccessStatusCode();

			var userResult = await response.Content.ReadFromJsonAsync<GraphGroupUsersResult>(cancellationToken: cancellationToken);
			if (userResult != null)
			{
				ProcessUserResult(userResult, searchResults);
				SetNextRequestUrl(userResult.NextLink);
			}
		}
		catch (Exception ex)
		{
			// Partial results are dropped, so a failure always returns an empty list.
			searchResults = [];
			_logger.LogError(ex, "SearchGroupUsersAsync: {Message}", ex.Message);
		}
		return searchResults;
	}

	/// <summary>
	/// Returns null when no next page is stored, when the response body deserializes to null, or on
	/// failure. A failure leaves the stored URL unchanged.
	/// </summary>
	public async Task<List<Contact>?> SearchGroupUsersNextPageAsync(CancellationToken cancellationToken)
	{
		List<Contact>? searchResults = null;
		try
		{
			if (!string.IsNullOrEmpty(_nextSearchRequestUrl))
			{
				var request = new HttpRequestMessage(HttpMethod.Get, _nextSearchRequestUrl)
				{
					Headers = { { "Accept", "application/json" }, { "ConsistencyLevel", "eventual" } }
				};

				var response = await _graphHttpProvider.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
				response.EnsureSuccessStatusCode();

				var userResult = await response.Content.ReadFromJsonAsync<GraphGroupUsersResult>(cancellationToken: cancellationToken);
				if (userResult != null)
				{
					searchResults = [];
					ProcessUserResult(userResult, searchResults);
					SetNextRequestUrl(userResult.NextLink);
				}
			}
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "SearchGroupUsersNextPageAsync: {Message}", ex.Message);
		}
		return searchResults;
	}

	private void SetNextRequestUrl(string nextLink)
	{
		if (!string.IsNullOrEmpty(nextLink))
		{
			var uri = new Uri(nextLink);
			_nextSearchRequestUrl = uri.PathAndQuery.TrimStart('/');
		}
		else
		{
			_nextSearchRequestUrl = null;
		}
	}

	/// <summary>
	/// Adds users that have a user principal name, skipping any whose tenant-stripped id matches an
	/// ExternalId already in the list.
	/// </summary>
	private static void ProcessUserResult(GraphGroupUsersResult userResult, List<Contact> newContacts)
	{
		foreach (var contact in userResult.Value)
		{
			var externalId = GraphContactsProvider.RemoveTenantIdFromExternalId(contact.Id);
			if (!string.IsNullOrWhiteSpace(contact.UserPrincipalName) &&
				newContacts.Find(c => c.ExternalId == externalId) == null)
			{
				newContacts.Add(GraphContactsProvider.CreateContactFromUser(contact));
			}
		}
	}

	/// <summary>
	/// Returns the service principal's object id, or null when the request fails or the response
	/// has no id.
	/// </summary>
	public async Task<string?> GetApplicationObjectIdAsync(string applicationId)
	{
		try
		{
			var request = new HttpRequestMessage(HttpMethod.Get, $"v1.0/servicePrincipals(appId='{applicationId}')?$select=id")
			{
				Headers = { { "Accept", "application/json" } }
			};

			using var response = await _graphHttpProvider.SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None);
			var responseString = response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : string.Empty;
			var objectId = JObject.Parse(responseString).GetValue("id")?.Value<string>();
			return objectId;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "GetApplicationObjectIdAsync exception: {Message}", ex.Message);
		}
		return null;
	}
}
