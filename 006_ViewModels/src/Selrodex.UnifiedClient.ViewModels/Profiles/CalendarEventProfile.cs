/*
 * AutoMapper profile mapping service calendar events and people to their view-model types, one
 * direction only; registering the person map lets CalendarPerson members inside an event map too.
 */
using AutoMapper;
using CEvent = Selrodex.UnifiedClient.Services.Models.Calendar.CalendarEvent;
using CEventDM = Selrodex.UnifiedClient.ViewModels.Models.CalendarEventDM;
using CEventPerson = Selrodex.UnifiedClient.Services.Models.Calendar.CalendarPerson;
using CEventPersonDM = Selrodex.UnifiedClient.ViewModels.Models.CalendarPersonDM;

namespace Selrodex.UnifiedClient.ViewModels;
public class CalendarEventProfile : Profile
{
    public CalendarEventProfile()
    {
        CreateMap<CEvent, CEventDM>();
        CreateMap<CEventPerson, CEventPersonDM>();
    }
}
