/*
 * Displays a markdown string through MudMarkdown, with headings shrunk and paragraphs set in
 * body2. Link clicks are routed to the injected browser service, which opens the link target.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.PlatformInterfaces;
using System.Windows.Input;

namespace Selrodex.UnifiedClient.SharedUI.Components.Auth
{
    public class CustomMessageMarkdown : NowComponent
    {
        [Inject]
        private IBrowser browser { get; set; } = default!;
        [Parameter]
        public string Value { get; set; } = default!;

        /// <summary>
        /// Stays null until OnInitialized runs, which happens before the first render.
        /// </summary>
        private ICommand? launchLinkCommand;

        protected override void OnInitialized()
        {
            InitializeTracking("auth", new[] { "customMessageMarkdown" });

            // Created once at initialization, so every render passes the same command instance.
            // Null or empty link targets are ignored rather than opened.
            launchLinkCommand = new AsyncRelayCommand<string>(async (uri) => {
                if (!string.IsNullOrEmpty(uri))
                {
                    await browser.OpenAsync(uri);
                }
            });
        }

        /// <summary>
        /// Demotes markdown headings: h1 shows as h4, h2 as h5, and every other level, h3 included,
        /// as h6.
        /// </summary>
        private Typo TransformMarkdownHeaderTypo(Typo typo)
        {
            return typo switch
            {
                Typo.h1 => Typo.h4,
                Typo.h2 => Typo.h5,
                _ => Typo.h6,
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudMarkdown>(0);
            builder.AddComponentParameter(1, "Value", Value);
            builder.AddComponentParameter(2, "OverrideHeaderTypo", (Func<Typo, Typo>)TransformMarkdownHeaderTypo);
            builder.AddComponentParameter(3, "ParagraphTypo", (Typo?)Typo.body2);
            builder.AddComponentParameter(4, "LinkCommand", launchLinkCommand);
            builder.CloseComponent();
        }
    }
}
