using System;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Pages
{
    /// <summary>
    /// Both Authorize attributes apply, so the route needs a signed-in user who is also in the USER
    /// role. The layout and route attributes take the place of the directives a markup page would
    /// declare.
    /// </summary>
    [Authorize]
    [Authorize(Roles="USER")]
    [Layout(typeof(Layouts.DefaultLayout))]
    [Route("/about")]
    public class About : NowComponent, IDisposable
    {
        /// <summary>
        /// A minimum width keeps the label column aligned across every info row. OnInitialized may
        /// replace it before the first render, and each render reads the current value.
        /// </summary>
        private string _promptStyle = "min-width: 130px;";
        /// <summary>
        /// Lets long values, such as an email or a session ID, break at any character instead of
        /// overflowing the row.
        /// </summary>
        private string _valueStyle = "word-break: break-all;";

        /// <summary>
        /// Sequence numbers are literal so the diff can match frames between renders. Each lambda
        /// receives its own builder scope, so numbering restarts at 0 inside every child fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", Strings.About);
            builder.CloseComponent();

            builder.OpenComponent<MudStack>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(0);
                content.AddComponentParameter(1, "Row", true);
                content.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudImage>(0);
                    header.AddComponentParameter(1, "Src", WhiteLabelling.WhiteLabelling.AppIcon);
                    header.AddComponentParameter(2, "Class", "rounded");
                    header.AddComponentParameter(3, "Width", (int?)128);
                    header.AddComponentParameter(4, "Height", (int?)128);
                    header.CloseComponent();

                    header.OpenComponent<MudStack>(5);
                    header.AddComponentParameter(6, "Spacing", 0);
                    header.AddAttribute(7, "ChildContent", (RenderFragment)(details =>
                    {
                        AddText(details, 0, Typo.h5, null, null, Text(WhiteLabelling.WhiteLabelling.AppName));
                        // Builds one line from the version label, a space and the view model's
                        // version string, rather than formatting a single string.
                        AddText(details, 1, Typo.body1, null, null, version =>
                        {
                            version.AddContent(0, Strings.Version);
                            version.AddContent(1, " ");
                            version.AddContent(2, viewModel.AppVersion);
                        });
                        AddText(details, 2, Typo.body1, null, null, Text(Strings.CopyrightShort));
                        // The "_blank" target opens the vendor page in a new browser tab or
                        // window.
                        AddLink(details, 3, "https://vendor.example", "_blank", null, Text("Example Vendor Corp."));
                    }));
                    header.CloseComponent();
                }));
                content.CloseComponent();

                AddText(content, 4, Typo.body1, null, "mt-4", Text(Strings.ProductDescription));
                // The terms sentence and its link share one MudText, so the link stays inline
                // after the message.
                AddText(content, 5, Typo.body1, null, null, terms =>
                {
                    terms.AddContent(0, Strings.TermsOfUseMessage);
                    terms.AddContent(1, " ");
                    AddLink(terms, 2, "https://vendor.example/support-archives/termsofuse", "_blank", null, Text(Strings.TermsOfUse));
                });

                content.OpenComponent<MudStack>(6);
                content.AddComponentParameter(7, "class", "mt-4");
                content.AddAttribute(8, "ChildContent", (RenderFragment)(info =>
                {
                    AddRow(info, 0, row =>
                    {
                        AddText(row, 0, Typo.body1, _promptStyle, null, Text(Strings.User));
                        AddText(row, 1, Typo.body1, _valueStyle, null, Text(viewModel.UserEmail));
                    });
                    AddRow(info, 1, row =>
                    {
                        AddText(row, 0, Typo.body1, _promptStyle, null, Text(Strings.Tenant));
                        AddText(row, 1, Typo.body1, _valueStyle, null, Text(viewModel.TenantName));
                    });
                    AddRow(info, 2, row =>
                    {
                        AddText(row, 0, Typo.body1, _promptStyle, null, Text(Strings.Feedback));
                        AddLink(row, 1, FeedbackHref, "_blank", _valueStyle, Text(FeedbackEmail));
                    });
                    // The diagnostics row is added only when a session ID exists. Its sequence 3
                    // stays reserved either way, so the diff still lines up the rows.
                    if (!string.IsNullOrEmpty(viewModel.SessionId))
                    {
                        AddRow(info, 3, row =>
                        {
                            AddText(row, 0, Typo.body1, _promptStyle, null, Text(Strings.DiagnosticsID));
                            AddText(row, 1, Typo.body1, _valueStyle, null, Text(viewModel.SessionId));
                        });
                    }

                    // The child content renders only when the user satisfies the
                    // AppEnvironmentSwitching policy. The authentication state passed as context
                    // is not read.
                    info.OpenComponent<AuthorizeView>(4);
                    info.AddComponentParameter(5, "Policy", "AppEnvironmentSwitching");
                    info.AddAttribute(6, "ChildContent", (RenderFragment<AuthenticationState>)(context => environment =>
                    {
                        AddRow(environment, 0, row =>
                        {
                            AddText(row, 0, Typo.body1, _promptStyle, null, Text(Strings.AppEnvironment));
                            // The link and the fallback text use different sequences (1 and 2), so
                            // switching between them replaces the frame instead of patching one
                            // component into the other.
                            if (!string.IsNullOrEmpty(viewModel.AppEnvironment))
                            {
                                // With no target, this app-relative path navigates within the app
                                // in the same window.
                                AddLink(row, 1, "/appenvironment", null, _valueStyle, Text(viewModel.AppEnvironment));
                            }
                            else
                            {
                                AddText(row, 2, Typo.body1, _valueStyle, null, Text(Strings.Unknown));
                            }
                        });
                    }));
                    info.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a plain string as a fragment so that the helpers can take either fixed text or
        /// composed content.
        /// </summary>
        private static RenderFragment Text(string text)
        {
            return builder => builder.AddContent(0, text);
        }

        /// <summary>
        /// The region gives the row its own sequence space, so the inner numbers 0 to 2 cannot
        /// clash with the caller's numbering. A caller can use it several times with distinct
        /// sequences.
        /// </summary>
        private static void AddRow(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Style and class are sent only when non-null, so MudText keeps its own defaults
        /// otherwise. The skipped parameters keep fixed numbers 2 and 3, so frame positions stay
        /// stable.
        /// </summary>
        private static void AddText(RenderTreeBuilder builder, int sequence, Typo typo, string style, string cssClass, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", typo);
            if (style != null)
            {
                builder.AddComponentParameter(2, "Style", style);
            }
            if (cssClass != null)
            {
                builder.AddComponentParameter(3, "Class", cssClass);
            }
            builder.AddAttribute(4, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Same pattern as AddText. A null target or style leaves that parameter unset on the
        /// MudLink.
        /// </summary>
        private static void AddLink(RenderTreeBuilder builder, int sequence, string href, string target, string style, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudLink>(0);
            builder.AddComponentParameter(1, "Href", href);
            if (target != null)
            {
                builder.AddComponentParameter(2, "Target", target);
            }
            if (style != null)
            {
                builder.AddComponentParameter(3, "Style", style);
            }
            builder.AddAttribute(4, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private string FeedbackEmail
        {
            get
            {
                return WhiteLabelling.WhiteLabelling.FeedbackEmail;
            }
        }

        /// <summary>
        /// Adds the mailto: scheme to the white-label feedback address, so clicking the link opens
        /// the mail client addressed to it.
        /// </summary>
        private string FeedbackHref
        {
            get
            {
                return $"mailto:{FeedbackEmail}"; ;
            }
        }

        /// <summary>
        /// Runs before the first render, so the widened label width applies to every prompt row
        /// from the start. Tracking is registered, then the view model is bound as the binding
        /// context.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("pages", "about");
            SetBindingContext(viewModel);
            // When environment switching is allowed, the label column widens from 130px to 230px.
            if (viewModel.AllowEnvironmentSwitching)
            {
                _promptStyle = "min-width: 230px;";
            }
        }

        /// <summary>
        /// Injected before OnInitialized runs. It supplies every dynamic value the page shows.
        /// </summary>
        [Inject]
        private IAboutViewModel viewModel { get; set; }

        /// <summary>
        /// Forwards disposal to the NowComponent base and adds no cleanup of its own.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }
    }
}
