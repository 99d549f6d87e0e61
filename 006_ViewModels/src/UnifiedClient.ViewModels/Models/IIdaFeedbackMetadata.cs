/*
 * Turns feedback metadata into lists of text lines through one interface. The generic form
 * serializes its whole value as a single JSON string. The call form writes topic, call kind and
 * duration, then participant names grouped by whether they are Teams users.
 */
using System.Text.Json;
using Microsoft.IdentityModel.Tokens;

namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public interface IIdaFeedbackMetadataDM
    {
        IList<string> GetStrings();
    }

    public class IdaFeedbackMetadataDM : IIdaFeedbackMetadataDM
    {
        public object? Value { get; init; }

        public IList<string> GetStrings()
        {
            // A null value gives an empty list rather than the JSON text null.
            if (Value == null) return new List<string>();

            // Any serialization failure is swallowed and also gives an empty list, so callers
            // cannot tell it apart from a null value.
            try
            {
                return new List<string> { JsonSerializer.Serialize(Value) };
            }
            catch
            {
                return new List<string>();
            }
        }
    }

    public class IdaFeedbackCallMetadataDM : IIdaFeedbackMetadataDM
    {
        public List<Participant> Participants { get; set; } = [];
        public string Duration { get; set; } = string.Empty;
        public string Topic { get; set; } = string.Empty;
        public bool IsTeamsCall { get; set; } = false;

        public IList<string> GetStrings()
        {
            // Participants are split by IsTeamsUser into two comma-joined name lists; for example
            // Ann (not Teams) and Bo (Teams) give "Onsight Now Participants: Ann" and "Team
            // Participants: Bo".
            var onsightNowParticipants = string.Join(", ", Participants.Where(x => !x.IsTeamsUser).Select(x => x.Name));
            var teamParticipants = string.Join(", ", Participants.Where(x => x.IsTeamsUser).Select(x => x.Name));

            var stringBuilder = new List<string>
            {
                $"Topic: {Topic}",
                $"IsTeamsCall: {IsTeamsCall}",
                $"Duration: {Duration}"
            };

            // A group with no participants joins to an empty string and its line is left out,
            // while the first three lines are always present.
            if (!onsightNowParticipants.IsNullOrEmpty())
            {
                stringBuilder.Add($"Onsight Now Participants: {onsightNowParticipants}");
            }

            if (!teamParticipants.IsNullOrEmpty())
            {
                stringBuilder.Add($"Team Participants: {teamParticipants}");
            }

            return stringBuilder;
        }

        public class Participant
        {
            public bool IsTeamsUser { get; set; } = false;
            public string Name { get; set; } = string.Empty;
            public string UserId { get; set; } = string.Empty;
        }
    }
}
