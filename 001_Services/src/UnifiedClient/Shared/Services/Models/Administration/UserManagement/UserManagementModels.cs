/*
 * Enumerations for user administration: whether a user is active, the user-management search error
 * code, and the kind of user account.
 */
using System.Reflection.Metadata;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models
{
    public enum UserState
    {
        /// <summary>
        /// First member, so an unset UserState reads as Inactive.
        /// </summary>
        Inactive,
        Active,
    }

    public enum UserManagementNotificationCode
    {
        SearchError
    }

    public enum UserType
    {
        [EnumMember(Value = "unknownFutureValue")]
        Unknown,
        [EnumMember(Value = "member")]
        InternalUser,
        [EnumMember(Value = "guest")]
        InternalGuest,
        ExternalUser,
        ExternalGuest
    }
}
