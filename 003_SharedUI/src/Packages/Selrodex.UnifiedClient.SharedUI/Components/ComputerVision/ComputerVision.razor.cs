/*
 * Shows image-analysis results in a drawer that is open only while the injected view model holds a
 * non-null PropertiesDM, and passes that collection to ComputerVisionList for display. Closing the
 * drawer and disposing the component both run the view model's ClearCommand when it can execute.
 * The results are therefore cleared from the view model rather than only hidden.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.ComputerVision;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Selrodex.UnifiedClient.SharedUI.Components.ComputerVision
{
    public class ComputerVision : NowComponent, IDisposable
    {
        #region Injected Services
        [Inject] private IComputerVisionViewModel vm { get; set; }
        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Drawer>(0);
            builder.AddComponentParameter(1, "Title", Strings.ImageAnalysis);
            builder.AddComponentParameter(2, "CloseButtonIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
            // This is recomputed on every render, so the drawer follows PropertiesDM: a null value
            // closes it, and any collection, even an empty one, opens it.
            builder.AddComponentParameter(3, "DrawerOpen", ShouldOpenDrawer());
            builder.AddComponentParameter(4, "CurrentDrawerValueChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(HandleDrawerOpenChanged)));
            builder.AddAttribute(5, "Child", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<ComputerVisionList>(6);
                childBuilder.AddComponentParameter(7, "Properties", vm.PropertiesDM);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("computerVision");
            //Set binding context for ViewModel and tracking features
            SetBindingContext(vm);
        }

        /// <summary>
        /// Ask host to clean-up this component and its children (disconnect from events and JSRuntime)
        /// </summary>
        public new void Dispose()
        {
            // Check if vm is null
            if (vm != null && vm.ClearCommand.CanExecute(null))
            {
                vm.ClearCommand.Execute(null);
            }

            // Because this class lists IDisposable itself, calls through that interface reach this
            // method rather than the hidden base Dispose. The base cleanup still runs here, after
            // the clear.
            base.Dispose();
        }

        bool ShouldOpenDrawer() => vm.PropertiesDM != null;

        void HandleDrawerOpenChanged(bool open)
        {
            // Only a close (false) clears results; an open notification does nothing here.
            if (!open && vm.ClearCommand.CanExecute(null))
            {
                vm.ClearCommand.Execute(null);
            }
        }
    }
}
