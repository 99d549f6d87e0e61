/*
 * Renders a list of computer-vision properties through the shared Collection component. Each item
 * gets a divider followed by a ComputerVisionProperty, and an empty collection shows a centred
 * NoImageAnalysis message instead.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Models.ComputerVision;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.ComputerVision
{
    public class ComputerVisionList : NowComponent
    {
        /// <summary>
        /// Defaults to an empty collection, so the empty-results text is shown when no value is
        /// supplied.
        /// </summary>
        [Parameter] public ObservableCollection<CVPropertyDM> Properties { get; set; } = new ObservableCollection<CVPropertyDM>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Shared.Collection<CVPropertyDM>>(0);
            builder.AddComponentParameter(1, "Items", (IEnumerable<CVPropertyDM>)Properties);
            builder.AddComponentParameter(2, "Spacing", 0);
            builder.AddAttribute(3, "EmptyResults", (RenderFragment)(emptyBuilder =>
            {
                emptyBuilder.OpenComponent<MudText>(4);
                emptyBuilder.AddComponentParameter(5, "Class", "mt-10");
                emptyBuilder.AddComponentParameter(6, "Align", Align.Center);
                emptyBuilder.AddComponentParameter(7, "Typo", Typo.h5);
                emptyBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(9, Strings.NoImageAnalysis);
                }));
                emptyBuilder.CloseComponent();
            }));
            // The divider comes before each item, so the first entry also has a line above it.
            builder.AddAttribute(10, "ItemTemplate", (RenderFragment<CVPropertyDM>)(property => itemBuilder =>
            {
                itemBuilder.OpenComponent<MudDivider>(11);
                itemBuilder.CloseComponent();
                itemBuilder.OpenComponent<ComputerVisionProperty>(13);
                itemBuilder.AddComponentParameter(14, "Property", property);
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // Registers tracking under the same first name the parent drawer uses, plus a second
            // part for the list.
            InitializeTracking("computerVision", "list");
        }
    }
}
