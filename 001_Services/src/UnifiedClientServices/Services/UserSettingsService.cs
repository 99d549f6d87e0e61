/*
 * Stores per-user key/value data and one shared UserSettings object in unsecured local storage.
 * Per-user keys are prefixed with the email of the logged-in user, which is tracked from
 * LoginMessage. Before login or after logout the prefix is empty, so keys become "_key" and are
 * shared by every anonymous session. UserSettings is loaded from JSON under a fixed key when the
 * service is built.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.UserSettings;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public partial class UserSettingsService : ServiceBase, IUserSettingsService
    {
        private readonly IUnsecureLocalStorageProvider _storageProvider;
        /// <summary>
        /// This key gets no user prefix, so UserSettings is shared by every user on the device.
        /// </summary>
        private readonly string UserSettingsKey = "UserSettings";

        [ObservableProperty]
        private UserSettings _userSettings = new UserSettings();

        /// <summary>
        /// Holds the logged-in email; a LoggedIn message without an email keeps the previous value.
        /// </summary>
        private string UserId = string.Empty;

        public UserSettingsService(
            IBaseServices baseServices,
            IUnsecureLocalStorageProvider storageProvider)
             : base(baseServices)
        {
            _storageProvider = storageProvider;

            MessengerService.Register<LoginMessage>(this, HandleLoginMessage);

            // Until Initialization completes, UserSettings is the default instance set on the
            // field.
            Initialization = InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            var userSettings = await _storageProvider.GetAsync<string>(UserSettingsKey, string.Empty);

            UserSettings = UserSettings.FromJson(userSettings);
        }

        private void HandleLoginMessage(object o, LoginMessage loginMessage)
        {
            switch (loginMessage.Type)
            {
                case LoginMessageType.LoggedIn:
                    if (loginMessage.User?.Email != null)
                    {
                        UserId = loginMessage.User.Email;
                    }
                    break;
                case LoginMessageType.LoggedOut:
                    UserId = string.Empty;
                    break;
            }
        }

        public async Task<T> GetAsync<T>(string key, T defaultValue)
        {
            return await _storageProvider.GetAsync<T>(UserId + "_" + key, defaultValue);
        }

        public async Task SetAsync<T>(string key, T value)
        {
            await _storageProvider.SetAsync<T>(UserId + "_" + key, value!);
        }

        public async Task RemoveAsync(string key)
        {
            await _storageProvider.RemoveAsync(UserId + "_" + key);
        }

        public async Task UpdateUserSettingsAsync(UserSettings userSettings)
        {
            // Storage is written before the property changes, so observers are notified only after
            // the write. If the write throws, the property keeps its old value.
            await _storageProvider.SetAsync<string>(UserSettingsKey, userSettings.ToJson());

            UserSettings = userSettings;
        }
    }
}
