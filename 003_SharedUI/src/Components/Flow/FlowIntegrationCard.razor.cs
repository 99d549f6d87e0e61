/*
 * Code-behind for a card component: the LeftMargin parameter is prefixed to the "rounded-lg" class
 * list, Outlined defaults to true, and initialization calls the inherited tracking setup with
 * "flow" and "integrationCard".
 */
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.Flow
{
    public partial class FlowIntegrationCard : NowComponent
    {
        [Parameter]
        public string LeftMargin { get; set; } = "";

        [Parameter]
        public bool Outlined { get; set; } = true;


        [Inject]
        IFlowAuthenticationViewModel vm { get; set; }

        /// <summary>
        /// With the default empty LeftMargin this yields " rounded-lg", whose leading space is
        /// harmless in a class attribute.
        /// </summary>
        private string CardClass => $"{LeftMargin} rounded-lg";

        protected override void OnInitialized()
        {
            InitializeTracking("flow", "integrationCard");
        }
    }
}
