/*
 * Meeting participants of three kinds: user, email and SMS. Each reports its kind, a string key
 * and a clone of itself. The key is the kind prefix plus the identifying value, so an email and a
 * phone with the same text still get different keys.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models;

public abstract class MeetingParticipantDM
{
    public abstract MeetingParticipantType Type
    {
        get;
    }

    public abstract string Key
    {
        get;
    }

    public abstract MeetingParticipantDM Clone();
}

public class UserParticipantDM : MeetingParticipantDM
{
    public required ContactDM Contact { get; set; }

    public override MeetingParticipantType Type
    {
        get => MeetingParticipantType.User;
    }

    public override string Key
    {
        // Uses the contact's ExternalId, so an ExternalId of "7" gives "user:7".
        get => $"user:{Contact.ExternalId}";
    }

    public override MeetingParticipantDM Clone()
    {
        // Clones the contact too, rather than sharing it with the copy.
        return new UserParticipantDM()
        {
            Contact = Contact.Clone()
        };
    }
}

public class EmailParticipantDM : MeetingParticipantDM
{
    public required string Email { get; set; }

    public override MeetingParticipantType Type
    {
        get => MeetingParticipantType.Email;
    }

    public override string Key
    {
        get => $"email:{Email}";
    }

    public override MeetingParticipantDM Clone()
    {
        // Strings are immutable, so copying the reference gives an independent clone.
        return new EmailParticipantDM()
        {
            Email = Email
        };
    }
}

public class SmsParticipantDM : MeetingParticipantDM
{
    public required string PhoneNumber { get; set; }

    public override MeetingParticipantType Type
    {
        get => MeetingParticipantType.Sms;
    }

    public override string Key
    {
        get => $"sms:{PhoneNumber}";
    }

    public override MeetingParticipantDM Clone()
    {
        return new SmsParticipantDM()
        {
            PhoneNumber = PhoneNumber
        };
    }
}
