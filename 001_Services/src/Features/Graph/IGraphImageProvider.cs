/*
 * Image provider contract with property-change notification and a constant APIName.
 */
using System.ComponentModel;

namespace Selrodex.UnifiedClient.Services;

public interface IGraphImageProvider : IImageProvider, INotifyPropertyChanged
{
    public const string APIName = "GRAPH_PROFILE_PICTURE_API";
}
