/*
 * Describes one calendar person, organizer or participant, by name, email, picture and guest flag;
 * the list type is a plain List.
 */
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public class CalendarPersonDM
    {
        public string Name { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string ProfilePicture { get; set; } = string.Empty;
        public bool IsGuest { get; set; } = false;
                
    }

    public class CalendarPersonDMList : List<CalendarPersonDM> { }
}
