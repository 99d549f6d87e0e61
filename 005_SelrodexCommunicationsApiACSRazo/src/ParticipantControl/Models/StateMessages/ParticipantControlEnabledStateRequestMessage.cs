/*
 * Read-only record struct carrying one participant id, written in long form with an init-only
 * property, a constructor taking the id and a matching Deconstruct.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.StateMessages
{
    internal readonly record struct ParticipantControlEnabledStateRequestMessage
    {
        #region Public Properties

        public string ParticipantId { get; init; }

        #endregion Public Properties



        #region Constructors

        public ParticipantControlEnabledStateRequestMessage(string ParticipantId)
        {
            this.ParticipantId = ParticipantId;
        }

        #endregion Constructors



        #region Public Methods

        /// <summary>
        /// Gives the same one-value deconstruction that a positional record would generate.
        /// </summary>
        public void Deconstruct(out string ParticipantId)
        {
            ParticipantId = this.ParticipantId;
        }

        #endregion Public Methods
    }
}
