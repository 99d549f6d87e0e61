/*
 * Read-only record struct pairing a participant id with that participant's
 * ParticipantControlEnabledState, written in long form with init-only properties, a two-value
 * constructor and a matching Deconstruct.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.StateMessages
{
    internal readonly record struct ParticipantControlEnabledStateUpdateMessage
    {
        #region Public Properties

        public string ParticipantId { get; init; }

        public ParticipantControlEnabledState ParticipantControlEnabledState { get; init; }

        #endregion Public Properties



        #region Constructors

        /// <summary>
        /// The parameters share the property names, so this. is what makes each line assign the
        /// property rather than the parameter.
        /// </summary>
        public ParticipantControlEnabledStateUpdateMessage(string ParticipantId, ParticipantControlEnabledState ParticipantControlEnabledState)
        {
            this.ParticipantId = ParticipantId;
            this.ParticipantControlEnabledState = ParticipantControlEnabledState;
        }

        #endregion Constructors



        #region Public Methods

        /// <summary>
        /// Hands the values back in constructor order, so var (id, state) = message works as with a
        /// positional record.
        /// </summary>
        public void Deconstruct(out string ParticipantId, out ParticipantControlEnabledState ParticipantControlEnabledState)
        {
            ParticipantId = this.ParticipantId;
            ParticipantControlEnabledState = this.ParticipantControlEnabledState;
        }

        #endregion Public Methods
    }
}
