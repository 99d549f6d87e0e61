/*
 * Pairs a caption record with a contact and a selection flag, numbering each pairing with a
 * sequential Id that equality ignores.
 */
using System;

namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public readonly record struct ClosedCaption(DateTime Timestamp, string DisplayName, string Text, bool IsInCaptionLanguage);

public class ContactClosedCaption
{
    public string Id { get; set; }
    public ClosedCaption ClosedCaption { get; set; }
    public ContactDM Contact { get; set; }
    public bool Selected { get; set; }


    // global variables
    private static int _idCounter { get; set; }

    public ContactClosedCaption()
    {
    }

    public ContactClosedCaption(ClosedCaption closedCaption, ContactDM? contact)
    {
        // Prefix increment on the shared counter yields "1" first, then "2"; the parameterless
        // constructor leaves Id null.
        Id = (++_idCounter).ToString();
        ClosedCaption = closedCaption;
        Contact = contact;
    }

    // override object.Equals
    public override bool Equals(object obj)
    {
        var item = obj as ContactClosedCaption;

        if (item == null)
        {
            return false;
        }

        // Same caption, contact and Selected make two instances equal even with different Ids.
        return ClosedCaption == item.ClosedCaption
            && Contact == item.Contact
            && Selected == item.Selected;
    }

    /// <summary>
    /// Uses exactly the fields Equals compares.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(ClosedCaption, Contact, Selected);
}
