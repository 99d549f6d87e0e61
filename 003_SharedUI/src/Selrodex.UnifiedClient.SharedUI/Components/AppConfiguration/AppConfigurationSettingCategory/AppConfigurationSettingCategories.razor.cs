/*
 * Renders the list of app-configuration setting categories by building the render tree by hand.
 * Each category is one child AppConfigurationSettingCategory, given a localized label, a
 * SettingsCategoriesDM value and inline SVG icon markup. Three categories are wrapped in
 * AuthorizeView, so each appears only when its named policy is satisfied. Every child's
 * TreeViewRefChanged event is routed through HandleTreeViewRefChangedAsync to this component's own
 * TreeViewRefChanged parameter, so the parent gets all children's events through one callback.
 * ForGroupSettings is passed down to every child and also decides whether the contacts-list
 * category is shown.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.AppConfigurationSettingCategory
{
    public class AppConfigurationSettingCategories : NowComponent
    {
        /// <summary>
        /// Each icon constant is SVG markup passed unchanged as a child's Icon parameter. Most hold
        /// only inner path or group content, while IdaKnowledgeSourcesIcon holds a complete svg
        /// element.
        /// </summary>
        const string HomepageLayoutIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 20v-6h4v6h5v-8h3L12 3 2 12h3v8z\"/>";

        const string PermissionsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm0 10.99h7c-.53 4.12-3.28 7.79-7 8.94V12H5V6.3l7-3.11v8.8z\"/>";

        const string IdaKnowledgeSourcesIcon = "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\r\n<g clip-path=\"url(#clip0_881_82952)\">\r\n<path d=\"M9.67281 15.493L5.52344 20.5003V14.9709C5.52344 14.4622 5.93173 14.0498 6.4355 14.0498H8.76119C9.26495 14.0498 9.67325 14.4622 9.67325 14.9709V15.493H9.67281Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M13.9964 10.7409C13.9964 11.6451 13.2705 12.3783 12.3752 12.3783C11.8195 12.3783 10.7107 12.3725 10.7107 12.3725L10.709 9.11063C10.709 9.11063 11.4798 9.10352 12.3752 9.10352C13.2705 9.10352 13.9964 9.83668 13.9964 10.7409Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M15.041 10.7409C15.041 9.83668 15.767 9.10352 16.6623 9.10352C17.218 9.10352 18.3267 9.10929 18.3267 9.10929L18.3285 12.3712C18.3285 12.3712 17.5577 12.3783 16.6623 12.3783C15.767 12.3783 15.041 11.6451 15.041 10.7409Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M7.95342 9.11328H7.32822C6.43718 9.11328 5.71484 9.84279 5.71484 10.7427C5.71484 11.6426 6.43718 12.3721 7.32822 12.3721H7.95342C8.84446 12.3721 9.5668 11.6426 9.5668 10.7427C9.5668 9.84279 8.84446 9.11328 7.95342 9.11328Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M16.8293 3.5H7.17021C3.21003 3.5 0 6.74235 0 10.7414C0 14.1691 2.35781 17.0399 5.52472 17.7909V15.1888C3.74152 14.5139 2.46912 12.7747 2.46912 10.741C2.46912 8.12292 4.57834 5.99275 7.17065 5.99275H16.8298C19.4221 5.99275 21.5313 8.12292 21.5313 10.741C21.5313 13.359 19.4221 15.4892 16.8298 15.4892H16.6859V17.9828H16.8298C20.79 17.9828 24 14.7405 24 10.7414C24 6.74191 20.7895 3.5 16.8298 3.5H16.8293Z\" fill=\"black\" fill-opacity=\"0.6\"/>\r\n<path d=\"M9.67284 15.4893V15.4924L7.60938 17.9825H16.6847V15.4893H9.67284Z\" fill=\"url(#paint0_linear_881_82952)\"/>\r\n</g>\r\n<defs>\r\n<linearGradient id=\"paint0_linear_881_82952\" x1=\"10.3535\" y1=\"14.8019\" x2=\"15.1406\" y2=\"19.5419\" gradientUnits=\"userSpaceOnUse\">\r\n<stop stop-opacity=\"0\"/>\r\n<stop offset=\"0.1\" stop-opacity=\"0.25\"/>\r\n<stop offset=\"0.25\" stop-opacity=\"0.58\"/>\r\n<stop offset=\"0.39\" stop-opacity=\"0.6\"/>\r\n</linearGradient>\r\n<clipPath id=\"clip0_881_82952\">\r\n<rect width=\"24\" height=\"24\" fill=\"white\"/>\r\n</clipPath>\r\n</defs>\r\n</svg>";

        const string CollectionsIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6z\"/><path d=\"M20 2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm0 10l-2.5-1.5L15 12V4h5v8z\"/>";

        const string ReportsIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M15,3H5C3.9,3,3.01,3.9,3.01,5L3,19c0,1.1,0.89,2,1.99,2H19c1.1,0,2-0.9,2-2V9L15,3z M8,17c-0.55,0-1-0.45-1-1s0.45-1,1-1 s1,0.45,1,1S8.55,17,8,17z M8,13c-0.55,0-1-0.45-1-1s0.45-1,1-1s1,0.45,1,1S8.55,13,8,13z M8,9C7.45,9,7,8.55,7,8s0.45-1,1-1 s1,0.45,1,1S8.55,9,8,9z M14,10V4.5l5.5,5.5H14z\"/></g></g>";

        const string CallsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20.01 15.38c-1.23 0-2.42-.2-3.53-.56-.35-.12-.74-.03-1.01.24l-1.57 1.97c-2.83-1.35-5.48-3.9-6.89-6.83l1.95-1.66c.27-.28.35-.67.24-1.02-.37-1.11-.56-2.3-.56-3.53 0-.54-.45-.99-.99-.99H4.19C3.65 3 3 3.24 3 3.99 3 13.28 10.73 21 20.01 21c.71 0 .99-.63.99-1.18v-3.45c0-.54-.45-.99-.99-.99z\"/>";

        const string CustomMessagesIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 16v-5c0-3.07-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68C7.63 5.36 6 7.92 6 11v5l-2 2v1h16v-1l-2-2zm-5 0h-2v-2h2v2zm0-4h-2V8h2v4zm-1 10c1.1 0 2-.9 2-2h-4c0 1.1.89 2 2 2z\"/>";

        const string LicensesIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M21,10h-8.35C11.83,7.67,9.61,6,7,6c-3.31,0-6,2.69-6,6s2.69,6,6,6c2.61,0,4.83-1.67,5.65-4H13l2,2l2-2l2,2l4-4.04L21,10z M7,15c-1.65,0-3-1.35-3-3c0-1.65,1.35-3,3-3s3,1.35,3,3C10,13.65,8.65,15,7,15z\"/></g>";

        const string UsersIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

        const string ContactsListIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>";

        /// <summary>
        /// EditorRequired only makes tooling warn when a parent leaves this unset. At run time an
        /// unbound callback is tolerated, because HandleTreeViewRefChangedAsync checks HasDelegate.
        /// </summary>
        [Parameter, EditorRequired]
        public EventCallback<TreeViewRefChangedArgs> TreeViewRefChanged { get; set; }

        /// <summary>
        /// When true, every child receives true and the contacts-list category can appear. When
        /// false, that category is never rendered, whatever the user's authorization.
        /// </summary>
        [Parameter]
        public bool ForGroupSettings { get; set; }        

        protected override void OnInitialized()
        {
            // Runs once before the first render, passing the area name and section names as they
            // stand to the base class's InitializeTracking.
            InitializeTracking("appConfiguration", new string[] { "settingsCategories" });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals per call site, so the renderer's diff matches
            // the same category to the same frame on every render. The odd numbers are plain
            // whitespace text between categories.
            AddCategory(builder, 0, Strings.HomepageLayout, SettingsCategoriesDM.Homepage, HomepageLayoutIcon);
            builder.AddMarkupContent(1, "\r\n");
            AddCategory(builder, 2, Strings.Permissions, SettingsCategoriesDM.Permissions, PermissionsIcon);
            builder.AddMarkupContent(3, "\r\n");
            // The Ida category is rendered only when the "Ida" policy authorizes the current user.
            // Inside the lambda, numbering restarts at 0 because it writes into the
            // AuthorizeView's own content.
            AddAuthorizeView(builder, 4, "Ida", inner =>
                AddCategory(inner, 0, Strings.IdaKnowledgeSources, SettingsCategoriesDM.Ida, IdaKnowledgeSourcesIcon));
            builder.AddMarkupContent(5, "\r\n");
            AddCategory(builder, 6, Strings.Collections, SettingsCategoriesDM.Collections, CollectionsIcon);
            builder.AddMarkupContent(7, "\r\n");
            AddCategory(builder, 8, Strings.Reports, SettingsCategoriesDM.Reports, ReportsIcon);
            builder.AddMarkupContent(9, "\r\n");
            AddCategory(builder, 10, Strings.Calls, SettingsCategoriesDM.Calls, CallsIcon);
            builder.AddMarkupContent(11, "\r\n");
            AddCategory(builder, 12, Strings.CustomMessages, SettingsCategoriesDM.CustomMessages, CustomMessagesIcon);
            builder.AddMarkupContent(13, "\r\n");
            AddCategory(builder, 14, Strings.Licenses, SettingsCategoriesDM.Licenses, LicensesIcon);
            builder.AddMarkupContent(15, "\r\n\r\n");
            // Users is shown only to users who satisfy the "UserManagement" policy.
            AddAuthorizeView(builder, 16, "UserManagement", inner =>
                AddCategory(inner, 0, Strings.Users, SettingsCategoriesDM.UserManagement, UsersIcon));
            builder.AddMarkupContent(17, "\r\n");
            AddAuthorizeView(builder, 18, "GroupContacts", inner =>
            {
                // This check runs inside the authorized content. For example, with the
                // GroupContacts policy met but ForGroupSettings false, the AuthorizeView is still
                // rendered but emits nothing.
                if (ForGroupSettings)
                {
                    AddCategory(inner, 0, Strings.ContactsList, SettingsCategoriesDM.ContactLists, ContactsListIcon);
                }
            });
        }

        /// <summary>
        /// Adds one category child with five parameters. The TreeViewRefChanged parameter is bound
        /// to this component's handler, not to the parent's callback directly.
        /// </summary>
        void AddCategory(RenderTreeBuilder builder, int sequence, string text, SettingsCategoriesDM category, string icon)
        {
            // Opening a region gives the child its own sequence-number scope. Without it, the
            // repeated 0 to 5 numbers from several AddCategory calls would collide in one frame
            // list.
            builder.OpenRegion(sequence);
            builder.OpenComponent<AppConfigurationSettingCategory>(0);
            // A new EventCallback is created on every render with this component as receiver. The
            // child's events therefore pass through HandleTreeViewRefChangedAsync before reaching
            // the parent.
            builder.AddComponentParameter(1, "TreeViewRefChanged", EventCallback.Factory.Create<TreeViewRefChangedArgs>(this, HandleTreeViewRefChangedAsync));
            builder.AddComponentParameter(2, "ForGroupSettings", ForGroupSettings);
            builder.AddComponentParameter(3, "Text", text);
            builder.AddComponentParameter(4, "Category", category);
            builder.AddComponentParameter(5, "Icon", icon);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps authorized content in an AuthorizeView keyed by a policy name. Unauthorized users
        /// see nothing, because no NotAuthorized content is supplied.
        /// </summary>
        static void AddAuthorizeView(RenderTreeBuilder builder, int sequence, string policy, RenderFragment authorized)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", policy);
            // AuthorizeView expects a fragment that takes the AuthenticationState. The cast wraps
            // the plain fragment in one that ignores the state and returns it unchanged.
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(_ => authorized));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        async Task HandleTreeViewRefChangedAsync(TreeViewRefChangedArgs args)
        {
            // If the parent bound nothing, the child's event is dropped here instead of being
            // invoked on an empty callback.
            if(TreeViewRefChanged.HasDelegate)
            {
                await TreeViewRefChanged.InvokeAsync(args);
            }
        }

    }
}
