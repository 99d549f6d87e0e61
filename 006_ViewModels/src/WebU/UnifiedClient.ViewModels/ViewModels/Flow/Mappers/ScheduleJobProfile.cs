/*
 * Maps scheduled jobs and their nested task, step, substep, attachment and user types from service
 * models to view models, one way only.
 */
using System;
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Flow;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class ScheduleJobProfile : Profile
    {
        public ScheduleJobProfile()
        {
            // JobStatus arrives as a string and is parsed into FlowJobStatus with a case-sensitive
            // match. A null or unrecognised value becomes FlowJobStatus.Unknown instead of
            // throwing.
            CreateMap<ScheduledJob, ScheduledJobDM>()
                .ForMember(dest => dest.JobStatus, act => act.MapFrom((src, dst) =>
                    Enum.TryParse(typeof(FlowJobStatus), src.JobStatus, out object result) ? result : FlowJobStatus.Unknown))
                .IgnoreAllSourcePropertiesWithAnInaccessibleSetter();

            // Task state uses the same parse with the same fallback to Unknown.
            CreateMap<ScheduledJob.TaskDatum, ScheduledJobDM.TaskDatum>()
                .ForMember(dest => dest.State, act => act.MapFrom((src, dst) =>
                    Enum.TryParse(typeof(FlowJobStatus), src.State, out object result) ? result : FlowJobStatus.Unknown))
                .IgnoreAllSourcePropertiesWithAnInaccessibleSetter();

            CreateMap<ScheduledJob.Step, ScheduledJobDM.Step>();

            CreateMap<ScheduledJob.Substep, ScheduledJobDM.Substep>();

            CreateMap<ScheduledJob.Attachment, ScheduledJobDM.Attachment>();

            CreateMap<ScheduledJob.User, ScheduledJobDM.User>();
        }
    }
}
