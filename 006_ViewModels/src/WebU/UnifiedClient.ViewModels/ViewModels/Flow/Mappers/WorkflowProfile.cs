/*
 * Maps workflows and their versions from service models to view models, turning each version's
 * text mode into WorkflowMode.
 */
using System;
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Flow;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class WorkflowProfile : Profile
    {
        public WorkflowProfile()
        {
            CreateMap<Workflow, WorkflowDM>()
                .IgnoreAllSourcePropertiesWithAnInaccessibleSetter();

            CreateMap<Workflow.Version, WorkflowDM.Version>()
                .ForMember(dest => dest.Mode, act => act.MapFrom((src, dst) =>
                {
                    // Upper-cases only the first character before the case-sensitive parse, so
                    // "abc" becomes "Abc". Unmatched text falls back to Unknown. An empty Mode
                    // throws at the index, and a null Mode throws as well.
                    string transform = src.Mode[0].ToString().ToUpper() + src.Mode[1..];
                    return Enum.TryParse(typeof(WorkflowMode), transform, out object result) ? result : WorkflowMode.Unknown;
                }))
                .IgnoreAllSourcePropertiesWithAnInaccessibleSetter();
        }
    }
}
