/*
 * A calendar participant; the parameterless constructor leaves every string empty, and the other
 * one sets the name and email.
 */
namespace Selrodex.UnifiedClient.Services.Models.Calendar;

public class CalendarPerson
{
    public CalendarPerson()
    {
    }

    public CalendarPerson(string name, string email)
    {
        Name = name;
        Email = email;
    }

    public string Name { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string ProfilePicture { get; set; } = string.Empty;

    public bool IsGuest { get; set; }
}
