using System.Collections.Specialized;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class IndexViewModel
{
    private void HandleFavoriteIdsChanged(object? sender, NotifyCollectionChangedEventArgs e) => ReloadFavorites();

    private void HandleContactDetailsLoaded(object? sender, EventArgs e) => ReloadFavorites();

    /// <summary>Reloads the favourite contacts shown on the home page, leaving out the signed-in user.</summary>
    private void ReloadFavorites()
    {
        Favorites = _mapper.Map<List<ContactDM>>(_contactsService.GetFavoriteContacts().Where(c => c.UserId != _authService.User?.UserId).ToList());
    }
}
