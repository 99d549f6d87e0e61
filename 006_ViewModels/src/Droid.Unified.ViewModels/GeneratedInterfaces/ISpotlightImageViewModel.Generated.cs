/*
 * Declares a disposable spotlight image view model that is initialized with a spotlight id,
 * exposes the spotlighted image and starts an image stream asynchronously.
 */
using System;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface ISpotlightImageViewModel : IViewModelBase<SpotlightImageCodeDM>, IDisposable
{
    void Initialize(string spotlightId);

    SpotlightedImageDM SpotlightedImageDM { get; }

    Task StartSpotlightImageStreamAsync(string imageId);
}
