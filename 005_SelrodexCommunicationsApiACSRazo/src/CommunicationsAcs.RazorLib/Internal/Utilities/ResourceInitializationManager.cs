/*
 * Limits how many resources are initialized at once to MaxActive. Each registered id sits in one
 * of two ordered linked lists: an active list of resources allowed to initialize and an inactive
 * list of those waiting, with a dictionary from id to its current node. Add, Remove and
 * RequestActivation rearrange the lists under one semaphore and, after releasing it, call
 * ProcessResourcesAsync. That method takes the semaphore again to deinitialize initialized
 * resources that dropped into the inactive list and to initialize active ones while the budget
 * allows. Initializer state-change events start a pass for some states, and once disposed, Add,
 * Remove, RemoveAll and RequestActivation do nothing.
 */
using System.Text;

using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;

using Microsoft.AspNetCore.Components;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;
/// <summary>
/// Class thats manages active resource components in queue.
/// </summary>
/// <remarks>
/// The component resource initialization manager manages concurrency by managing resource initialization of MaxActive.
/// </remarks>
/// <param name="maxActive"></param>
internal class ResourceInitializationManager(int maxActive)
    : IAsyncDisposable
{
    private readonly ILogger _logger = Logging.LoggerFactory.CreateLogger<ResourceInitializationManager>();
    private bool _disposed;

    /// <summary>
    /// Every node stored here belongs to _active or _inactive. Moving a resource creates a new
    /// node, so the entry must be overwritten; a stale node has a null List, and a later removal
    /// through it would leave the resource in its list.
    /// </summary>
    private readonly Dictionary<string, LinkedListNode<Resource>> _resources = [];
    /// <summary>
    /// Priority order: ActivateResource inserts at the front and demotes from the back, while Add
    /// and promotion from _inactive append at the back.
    /// </summary>
    private readonly LinkedList<Resource> _active = [];
    private readonly LinkedList<Resource> _inactive = [];
    /// <summary>
    /// Guards all three collections and is not reentrant, which is why each caller releases it
    /// before calling ProcessResourcesAsync, which takes it itself.
    /// </summary>
    private readonly SemaphoreSlim _collectionsLock = new(1,1);

    /// <summary>
    /// Clamped to at least 1, so an argument of 0 or -5 still allows one active resource.
    /// </summary>
    public int MaxActive { get; } = Math.Max(maxActive, 1);

    /// <summary>
    /// Dispose.
    /// </summary>
    /// <returns></returns>
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Dispose async core.
    /// </summary>
    /// <returns></returns>
    protected virtual async ValueTask DisposeAsyncCore()
    {
        // The flag is set before waiting for the lock, so public methods that check it return
        // early from then on.
        if (!_disposed)
        {
            _disposed = true;
            try
            {
                await _collectionsLock.WaitAsync();
                RemoveAllInternal();
            }
            finally
            {
                _collectionsLock.Release();
            }
        }
    }

    /// <summary>
    /// Adds a resource to the process queue which will later be initialized.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="resourceInitializer"></param>
    /// <returns></returns>
    public async Task Add(string id, IResourceInitializer resourceInitializer)
    {
        if (_disposed)
            return;
        _logger.LogTrace($"Add id={id}");
        bool process = false;
        try
        {
            await _collectionsLock.WaitAsync();
            // A duplicate id is ignored: the first initializer stays registered and no pass
            // starts.
            if (!_resources.ContainsKey(id))
            {
                Resource resource = new(id, resourceInitializer);
                LinkedListNode<Resource> node;
                // A new resource takes a free active slot and triggers a pass; otherwise it waits
                // at the end of the inactive list and no pass starts.
                if (_active.Count < MaxActive)
                {
                    node = _active.AddLast(resource);
                    process = true;
                }
                else
                {
                    node = _inactive.AddLast(resource);
                }
                _resources.Add(id, node);
                resourceInitializer.ResourceInitializationStateUpdated += IResourceInitializer_StateUpdated;
            }
        }
        finally
        {
            _collectionsLock.Release();
        }
        if (process)
            await ProcessResourcesAsync();
    }
    /// <summary>
    /// Remove a resource from the collection of resources to be managed.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task Remove(string id)
    {
        if (_disposed)
            return;
        _logger.LogTrace($"Remove id={id}");
        bool process = false;
        try
        {
            await _collectionsLock.WaitAsync();
            if (_resources.TryGetValue(id, out LinkedListNode<Resource>? node))
            {
                _resources.Remove(id);
                node.Value.Initializer.ResourceInitializationStateUpdated -= IResourceInitializer_StateUpdated;
                node.List?.Remove(node);
                // Refills a freed active slot with the earliest waiting resource whose state is
                // not NotAvailable; NotAvailable ones are skipped and stay put. Example: MaxActive
                // 2, active [a,b], inactive [c (NotAvailable), d]; removing a gives active [b,d].
                if (_active.Count < MaxActive)
                {
                    LinkedListNode<Resource>? inactiveNode = null;
                    for (var n = _inactive.First; n != null; n = n.Next)
                    {
                        if (n.Value.Initializer.ResourceInitializationState != ResourceInitializationState.NotAvailable)
                        {
                            inactiveNode = n;
                            break;
                        }
                    }
                    if (inactiveNode != null)
                    {
                        inactiveNode.List?.Remove(inactiveNode);
                        LinkedListNode<Resource> activeNode = _active.AddLast(inactiveNode.Value);
                        _resources[inactiveNode.Value.Id] = activeNode;
                    }
                }
                // A pass runs whenever a registered id was removed, even if nothing was promoted.
                process = true;
            }
        }
        finally
        {
            _collectionsLock.Release();
        }
        if (process)
            await ProcessResourcesAsync();
    }
    /// <summary>
    /// Remove all resources from the collection of resources to be managed.
    /// </summary>
    /// <returns></returns>
    public async Task RemoveAll()
    {
        if (_disposed)
            return;
        try
        {
            await _collectionsLock.WaitAsync();
            RemoveAllInternal();
        }
        finally
        {
            _collectionsLock.Release();
        }
    }

    /// <summary>
    /// Bring a managed resource to the top of the list.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task RequestActivation(string id)
    {
        if (_disposed)
            return;
        bool process = false;
        try
        {
            await _collectionsLock.WaitAsync();
            process = ActivateResource(id);
        }
        finally
        {
            _collectionsLock.Release();
        }
        if (process)
            await ProcessResourcesAsync();
    }
    /// <summary>
    /// Bring multiple resources with ordering to the top of the list.
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    public async Task RequestActivation(IEnumerable<string> ids)
    {
        if (_disposed)
            return;
        bool process = false;
        try
        {
            await _collectionsLock.WaitAsync();
            // Ids are visited in reverse because each ActivateResource puts its resource at the
            // front, so for ids [a,b,c] the active list then starts a, b, c. Unknown ids are
            // skipped, and one known id is enough to start a pass.
            foreach (string id in ids.Reverse())
                process |= ActivateResource(id);
        }
        finally
        {
            _collectionsLock.Release();
        }
        if (process)
            await ProcessResourcesAsync();
    }

    /// <summary>
    /// Moves a registered resource to the front of the active list and pushes overflow from the
    /// back of the active list onto the front of the inactive list; returns true only for a
    /// registered id. Example: MaxActive 2, active [x,y], activating z gives active [z,x] with y
    /// heading the inactive list.
    /// </summary>
    private bool ActivateResource(string id)
    {
        bool process = false;
        _logger.LogTrace($"{nameof(ActivateResource)} id={id}");
        if (_resources.TryGetValue(id, out LinkedListNode<Resource>? node))
        {
            node.List?.Remove(node);
            LinkedListNode<Resource> activeNode = _active.AddFirst(node.Value);
            _resources[id] = activeNode;
            while (_active.Count > MaxActive && _active.Last != null)
            {
                Resource resource = _active.Last.Value;
                _active.RemoveLast();
                LinkedListNode<Resource> inactiveNode = _inactive.AddFirst(resource);
                _resources[resource.Id] = inactiveNode;
            }
            process = true;
        }
        return process;
    }

    /// <summary>
    /// Runs with _collectionsLock already held by RemoveAll or DisposeAsyncCore; handlers are
    /// detached before the clear, so cleared initializers no longer start passes.
    /// </summary>
    private void RemoveAllInternal()
    {
        foreach (LinkedListNode<Resource> n in _resources.Values)
            n.Value.Initializer.ResourceInitializationStateUpdated -= IResourceInitializer_StateUpdated;
        _resources.Clear();
        _active.Clear();
        _inactive.Clear();
    }

    /// <summary>
    /// Starts a pass only for Uninitialized, Initialized and NotAvailable; every other state,
    /// including Failed, is ignored.
    /// </summary>
    private async void IResourceInitializer_StateUpdated(object? sender, ResourceInitializationStateUpdatedEventArgs args)
    {
        _logger.LogTrace($"{nameof(IResourceInitializer_StateUpdated)} id={args.Id} state={args.State}");
        switch (args.State)
        {
            case ResourceInitializationState.Uninitialized:
            case ResourceInitializationState.Initialized:
            case ResourceInitializationState.NotAvailable:
                await ProcessResourcesAsync();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Works in three steps under the lock: deinitialize inactive resources that are still
    /// initialized, count active resources that are neither Uninitialized nor Failed, then
    /// initialize Uninitialized or Failed active resources in list order until the count reaches
    /// MaxActive.
    /// </summary>
    private async Task ProcessResourcesAsync()
    {
        _logger.LogTrace("ProcessResourcesAsync++");
        try
        {
            await _collectionsLock.WaitAsync();
            int currentActiveResources = 0;
            // Inactive resources reporting Initialized count against MaxActive even while being
            // deinitialized in this pass, so fewer initializations may start until a later pass.
            foreach (Resource resource in _inactive.Where(IsResourceActive))
            {
                if (resource.Initializer.ResourceInitializationState == ResourceInitializationState.Initialized)
                {
                    _logger.LogTrace($"{nameof(ProcessResourcesAsync)} DeinitializeAsync id={resource.Id}");
                    await resource.Initializer.DeinitializeAsync();
                }
                currentActiveResources += 1;
            }
            List<Resource> activeResources = [];
            foreach (Resource resource in _active)
            {
                ResourceInitializationState state = resource.Initializer.ResourceInitializationState;
                // Resources in any other state already hold a slot; Uninitialized and Failed ones
                // become candidates, so a failed resource is retried on each pass while it stays
                // in the active list.
                if (state == ResourceInitializationState.Uninitialized || state == ResourceInitializationState.Failed)
                {
                    activeResources.Add(resource);
                    continue;
                }
                currentActiveResources += 1;
            }
            foreach (Resource resource in activeResources)
            {
                // Example: MaxActive 3, one initialized inactive resource and one initialized
                // active resource give a count of 2, so only the first candidate is initialized in
                // this pass.
                if (currentActiveResources >= MaxActive)
                    break;
                _logger.LogTrace($"{nameof(ProcessResourcesAsync)} InitializeRendererAsync id={resource.Id}");
                await resource.Initializer.InitializeAsync();
                currentActiveResources += 1;
            }
        }
        finally
        {
            _collectionsLock.Release();
        }
        _logger.LogTrace($"{nameof(ProcessResourcesAsync)} active#={_active.Count}, inactive#={_inactive.Count}");
        _logger.LogTrace("ProcessResourcesAsync--");
    }

    /// <summary>
    /// Only Initialized counts as holding a slot; every other state, including NotAvailable, gives
    /// false.
    /// </summary>
    private bool IsResourceActive(Resource resource)
    {
        return resource.Initializer.ResourceInitializationState switch
        {
            ResourceInitializationState.Uninitialized => false,
            ResourceInitializationState.Initialized => true,
            ResourceInitializationState.Failed => false,
            _ => false,
        };
    }

    /// <summary>
    /// Value type with member-wise equality on Id and Initializer, a ToString of the form "Resource
    /// { Id = ..., Initializer = ... }" and a Deconstruct for both members; each list node holds
    /// its own copy.
    /// </summary>
    private readonly struct Resource(string Id, IResourceInitializer Initializer)
        : IEquatable<Resource>
    {
        public string Id { get; init; } = Id;
        public IResourceInitializer Initializer { get; init; } = Initializer;

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Resource");
            builder.Append(" { ");
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Id = ");
            builder.Append(Id);
            builder.Append(", Initializer = ");
            builder.Append(Initializer);
            return true;
        }

        public static bool operator !=(Resource left, Resource right) => !(left == right);

        public static bool operator ==(Resource left, Resource right) => left.Equals(right);

        public override int GetHashCode()
        {
            return EqualityComparer<string>.Default.GetHashCode(Id) * -1521134295 + EqualityComparer<IResourceInitializer>.Default.GetHashCode(Initializer);
        }

        public override bool Equals(object? obj)
        {
            return obj is Resource resource && Equals(resource);
        }

        public bool Equals(Resource other)
        {
            return EqualityComparer<string>.Default.Equals(Id, other.Id) && EqualityComparer<IResourceInitializer>.Default.Equals(Initializer, other.Initializer);
        }

        public void Deconstruct(out string Id, out IResourceInitializer Initializer)
        {
            Id = this.Id;
            Initializer = this.Initializer;
        }
    }

}
