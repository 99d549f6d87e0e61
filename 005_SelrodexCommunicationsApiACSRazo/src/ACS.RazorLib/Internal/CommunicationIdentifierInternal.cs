using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    /// <summary>
    /// Communications Identifier model with Json serialize and deserialize support
    /// Based on CommunicationIdentifierModel from  @azure/communication-common package of https://learn.microsoft.com/en-us/javascript/api/overview/azure/communication-calling-readme
    /// </summary>
    internal class CommunicationIdentifierInternal
    {
        /// <summary>
        /// Defaut Constructor for JsonSerializer
        /// </summary>
        public CommunicationIdentifierInternal()
        { }

        /// <summary>
        /// Constructor from CommunicationIdentifier
        /// </summary>
        /// <param name="communicationIdentifier"></param>
        public CommunicationIdentifierInternal(CommunicationIdentifier communicationIdentifier)
            : this(communicationIdentifier.Kind, communicationIdentifier.Id)
        { }

        /// <summary>
        /// Constructor for JS interop
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="id"></param>
        public CommunicationIdentifierInternal(CommunicationIdentifierKind kind, string id)
        {
            Kind = kind;

            switch (Kind)
            {
                case CommunicationIdentifierKind.CommunicationUser:
                    CommunicationUserKindId = id;
                    break;
                case CommunicationIdentifierKind.MicrosoftTeamsUser:
                    MicrosoftTeamsUserKindId = id;
                    break;
                default:
                    UnknownKindId = id;
                    break;
            }
        }

        /// <summary>
        /// The Kind of CommunicationIdentifier e.g. CommunicationUser, MicrosoftTeamsUser, Unknown
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CommunicationIdentifierKind Kind { get; init; } = CommunicationIdentifierKind.Unknown;

        /// <summary>
        /// Format CommunicationIdentifierKind.CommunicationUser is 8:acs:****
        /// </summary>
        [JsonPropertyName("communicationUserId")]
        public string CommunicationUserKindId { get; init; } = string.Empty;

        /// <summary>
        /// Format CommunicationIdentifierKind.MicrosoftTeamsUser is 8:orgid:*****
        /// </summary>
        [JsonPropertyName("microsoftTeamsUserId")]
        public string MicrosoftTeamsUserKindId { get; init; } = string.Empty;

        /// <summary>
        /// Format CommunicationIdentifierKind.Unknown is *****
        /// </summary>
        [JsonPropertyName("id")]
        public string UnknownKindId { get; init; } = string.Empty;

        /// <summary>
        /// Computed Property that Id value dependent the the value of Kind 
        ///
        /// Use this instead of Kind and CommunicationUserKindId/MicrosoftTeamsUserKindId/UnknownKindId
        /// </summary>
        [JsonIgnore]
        public string Id
        {
            get
            {
                string value = string.Empty;

                switch (Kind)
                {
                    case CommunicationIdentifierKind.CommunicationUser:
                        value = CommunicationUserKindId;
                        break;
                    case CommunicationIdentifierKind.MicrosoftTeamsUser:
                        value = MicrosoftTeamsUserKindId;
                        break;
                    default:
                        value = UnknownKindId;
                        break;
                }

                return value;
            }
        }

        /// <summary>
        /// Computed Property that CommunicationIdentifier Argument for JS interop 
        /// </summary>
        [JsonIgnore]
        public object? JSInteropArgument
        {
            get
            {
                object? thisAsJsInteropArgument;

                switch (Kind)
                {
                    case CommunicationIdentifierKind.CommunicationUser:
                        thisAsJsInteropArgument = new { communicationUserId = Id };
                        break;
                    case CommunicationIdentifierKind.MicrosoftTeamsUser:
                        thisAsJsInteropArgument = new { microsoftTeamsUserId = Id };
                        break;
                    default:
                        thisAsJsInteropArgument = new { };
                        break;
                }

                return thisAsJsInteropArgument;
            }
        }
    }
}
