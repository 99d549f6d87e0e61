// Stands in for the Microsoft.Graph v4 client library: GraphServiceClient and the request builders and requests of the v1.0 URLs it composes.
namespace Microsoft.Graph;

public class GraphServiceClient : IBaseClient
{
    /// <summary>
    /// This stub requires httpProvider, while the SDK's constructor lets it default to null and
    /// then builds its own HttpProvider.
    /// </summary>
    public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider, IHttpProvider httpProvider)
    {
        BaseUrl = baseUrl.TrimEnd('/');
        AuthenticationProvider = authenticationProvider;
        HttpProvider = httpProvider;
    }

    public string BaseUrl { get; }

    public IAuthenticationProvider AuthenticationProvider { get; }

    public IHttpProvider HttpProvider { get; }

    public UserRequestBuilder Me => new(BaseUrl + "/me", this);

    public GraphServiceUsersCollectionRequestBuilder Users => new(BaseUrl + "/users", this);

    public GraphServiceDrivesCollectionRequestBuilder Drives => new(BaseUrl + "/drives", this);

    public GraphServiceSitesCollectionRequestBuilder Sites => new(BaseUrl + "/sites", this);

    public BatchRequestBuilder Batch => new(BaseUrl + "/$batch", this);
}

public class BaseRequestBuilder(string requestUrl, IBaseClient client)
{
    public string RequestUrl { get; } = requestUrl;

    public IBaseClient Client { get; } = client;

    public string AppendSegmentToRequestUrl(string urlSegment) => RequestUrl + "/" + urlSegment;
}

public class EntityRequest<T>(string requestUrl, IBaseClient client) : BaseRequest(requestUrl, client)
{
    public async Task<T> GetAsync(CancellationToken cancellationToken = default) => (await SendAsync<T>(null, cancellationToken))!;
}

public class StreamRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public StreamRequest Request() => new(RequestUrl, Client);
}

public class StreamRequest(string requestUrl, IBaseClient client) : BaseRequest(requestUrl, client)
{
    public Task<HttpResponseMessage> GetResponseAsync(CancellationToken cancellationToken = default) => SendRequestAsync(null, cancellationToken);
}

public interface IUserRequest : IBaseRequest
{
    Task<User> GetAsync(CancellationToken cancellationToken = default);
}

public class UserRequest(string requestUrl, IBaseClient client) : EntityRequest<User>(requestUrl, client), IUserRequest;

public class UserRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public ProfilePhotoRequestBuilder Photo => new(AppendSegmentToRequestUrl("photo"), Client);

    public UserCalendarViewCollectionRequestBuilder CalendarView => new(AppendSegmentToRequestUrl("calendarView"), Client);

    /// <summary>
    /// Takes no options here; the SDK's request builders also offer a Request overload that takes a
    /// list of options.
    /// </summary>
    public IUserRequest Request() => new UserRequest(RequestUrl, Client);
}

public class ProfilePhotoRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public StreamRequestBuilder Content => new(AppendSegmentToRequestUrl("$value"), Client);
}

public class UserCalendarViewCollectionRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public UserCalendarViewCollectionRequest Request(IEnumerable<Option> options) => new(RequestUrl, Client, options);
}

public class UserCalendarViewCollectionRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options) : BaseRequest(requestUrl, client, options)
{
    /// <summary>
    /// Gives a plain CollectionPage with no NextPageRequest; the SDK returns an
    /// IUserCalendarViewCollectionPage that can build the request for the next page.
    /// </summary>
    public Task<CollectionPage<Event>?> GetAsync(CancellationToken cancellationToken = default) => GetPageAsync<Event, CollectionPage<Event>>(cancellationToken);
}

public class GraphServiceUsersCollectionRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public UserRequestBuilder this[string id] => new(AppendSegmentToRequestUrl(id), Client);

    public IGraphServiceUsersCollectionRequest Request() => new GraphServiceUsersCollectionRequest(RequestUrl, Client);
}

public interface IGraphServiceUsersCollectionRequest : IBaseRequest
{
    Task<IGraphServiceUsersCollectionPage> GetAsync(CancellationToken cancellationToken = default);
}

public interface IGraphServiceUsersCollectionPage : IList<User>
{
    IGraphServiceUsersCollectionRequest? NextPageRequest { get; }

    void InitializeNextPageRequest(IBaseClient client, string nextPageLinkString);
}

public class GraphServiceUsersCollectionRequest(string requestUrl, IBaseClient client) : BaseRequest(requestUrl, client), IGraphServiceUsersCollectionRequest
{
    public async Task<IGraphServiceUsersCollectionPage> GetAsync(CancellationToken cancellationToken = default)
    {
        var page = await GetPageAsync<User, GraphServiceUsersCollectionPage>(cancellationToken);
        if (page?.NextLink is { } next) page.InitializeNextPageRequest(Client, next);
        return page!;
    }
}

public class GraphServiceUsersCollectionPage : CollectionPage<User>, IGraphServiceUsersCollectionPage
{
    public IGraphServiceUsersCollectionRequest? NextPageRequest { get; private set; }

    public void InitializeNextPageRequest(IBaseClient client, string nextPageLinkString) =>
        NextPageRequest = string.IsNullOrEmpty(nextPageLinkString) ? null : new GraphServiceUsersCollectionRequest(nextPageLinkString, client);
}

public class GraphServiceDrivesCollectionRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public DriveRequestBuilder this[string id] => new(AppendSegmentToRequestUrl(id), Client);
}

public class DriveRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public DriveItemsCollectionRequestBuilder Items => new(AppendSegmentToRequestUrl("items"), Client);

    public DriveSearchRequestBuilder Search(string q) => new(AppendSegmentToRequestUrl("microsoft.graph.search"), Client, q);

    public EntityRequest<Drive> Request() => new(RequestUrl, Client);
}

public class DriveItemsCollectionRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public DriveItemRequestBuilder this[string id] => new(AppendSegmentToRequestUrl(id), Client);
}

public class DriveItemRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public StreamRequestBuilder Content => new(AppendSegmentToRequestUrl("content"), Client);

    /// <summary>The item at a path below this one: <c>items/{id}:/{path}:</c>.</summary>
    public DriveItemRequestBuilder ItemWithPath(string path) => new($"{RequestUrl}:/{path.TrimStart('/')}:", Client);

    public DriveItemCreateUploadSessionRequestBuilder CreateUploadSession(DriveItemUploadableProperties item) =>
        new(AppendSegmentToRequestUrl("microsoft.graph.createUploadSession"), Client, item);

    public EntityRequest<DriveItem> Request() => new(RequestUrl, Client);
}

public class DriveItemCreateUploadSessionRequestBuilder(string requestUrl, IBaseClient client, DriveItemUploadableProperties item) : BaseRequestBuilder(requestUrl, client)
{
    public DriveItemCreateUploadSessionRequest Request() => new(RequestUrl, Client, item);
}

public class DriveItemCreateUploadSessionRequest(string requestUrl, IBaseClient client, DriveItemUploadableProperties item) : BaseRequest(requestUrl, client)
{
    public async Task<UploadSession> PostAsync(CancellationToken cancellationToken = default)
    {
        Method = "POST";
        return (await SendAsync<UploadSession>(new Dictionary<string, object> { ["item"] = item }, cancellationToken))!;
    }
}

public class DriveSearchRequestBuilder(string requestUrl, IBaseClient client, string q) : BaseRequestBuilder(requestUrl, client)
{
    public IDriveSearchRequest Request() => new DriveSearchRequest($"{RequestUrl}(q='{q}')", Client);
}

public interface IDriveSearchRequest : IBaseRequest
{
    Task<IDriveSearchCollectionPage> GetAsync(CancellationToken cancellationToken = default);
}

public interface IDriveSearchCollectionPage : IList<DriveItem>
{
    IDriveSearchRequest? NextPageRequest { get; }

    void InitializeNextPageRequest(IBaseClient client, string nextPageLinkString);
}

public class DriveSearchRequest(string requestUrl, IBaseClient client) : BaseRequest(requestUrl, client), IDriveSearchRequest
{
    public async Task<IDriveSearchCollectionPage> GetAsync(CancellationToken cancellationToken = default)
    {
        var page = await GetPageAsync<DriveItem, DriveSearchCollectionPage>(cancellationToken);
        if (page?.NextLink is { } next) page.InitializeNextPageRequest(Client, next);
        return page!;
    }
}

public class DriveSearchCollectionPage : CollectionPage<DriveItem>, IDriveSearchCollectionPage
{
    public IDriveSearchRequest? NextPageRequest { get; private set; }

    public void InitializeNextPageRequest(IBaseClient client, string nextPageLinkString) =>
        NextPageRequest = string.IsNullOrEmpty(nextPageLinkString) ? null : new DriveSearchRequest(nextPageLinkString, client);
}

public class GraphServiceSitesCollectionRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public SiteRequestBuilder this[string id] => new(AppendSegmentToRequestUrl(id), Client);

    /// <summary>The site at a server-relative path of a host: <c>sites/{hostname}:/{path}</c>.</summary>
    public SiteRequestBuilder GetByPath(string siteRelativePath, string hostname) =>
        new($"{AppendSegmentToRequestUrl(hostname)}:/{siteRelativePath.TrimStart('/')}", Client);
}

public class SiteRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public SiteDrivesCollectionRequestBuilder Drives => new(AppendSegmentToRequestUrl("drives"), Client);

    public EntityRequest<Site> Request() => new(RequestUrl, Client);
}

public class SiteDrivesCollectionRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public DriveRequestBuilder this[string id] => new(AppendSegmentToRequestUrl(id), Client);

    public SiteDrivesCollectionRequest Request() => new(RequestUrl, Client);
}

public class SiteDrivesCollectionRequest(string requestUrl, IBaseClient client) : BaseRequest(requestUrl, client)
{
    /// <summary>
    /// Gives a plain CollectionPage with no NextPageRequest, unlike the SDK, whose site drives page
    /// can request the next page.
    /// </summary>
    public Task<CollectionPage<Drive>?> GetAsync(CancellationToken cancellationToken = default) => GetPageAsync<Drive, CollectionPage<Drive>>(cancellationToken);
}

public class BatchRequestBuilder(string requestUrl, IBaseClient client) : BaseRequestBuilder(requestUrl, client)
{
    public BatchRequest Request() => new(RequestUrl, Client);
}

public class BatchRequest(string requestUrl, IBaseClient client) : BaseRequest(requestUrl, client)
{
    public async Task<BatchResponseContent> PostAsync(BatchRequestContent batchRequestContent, CancellationToken cancellationToken = default)
    {
        Method = "POST";
        return new BatchResponseContent(await SendRequestAsync(batchRequestContent.ToContent(), cancellationToken));
    }
}
