/*
 * A Blazor settings form, built by hand in render-tree code, that shows the effective license key
 * (its expiry and each licensed feature) and lets the user upload a replacement key.
 * BuildRenderTree wraps a paper in a MudForm, and BuildPaperContent fills it with a hidden file
 * input, a header from BuildHeader, and a setting item whose body comes from BuildLicenseContent,
 * which calls BuildLicenseRow once per license. The upload button is a label tied to the hidden
 * input, so choosing a file runs OnInputFileChange. That handler replaces
 * EffectiveAppSettings.Licenses.EffectiveValue and sets the status message, which the next render
 * reads back through the computed properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.Licenses;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Primary
{
    public class PrimaryLicenseSettings : SettingsForm, IDisposable
    {
        private const string LicenseIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M21,10h-8.35C11.83,7.67,9.61,6,7,6c-3.31,0-6,2.69-6,6s2.69,6,6,6c2.61,0,4.83-1.67,5.65-4H13l2,2l2-2l2,2l4-4.04L21,10z M7,15c-1.65,0-3-1.35-3-3c0-1.65,1.35-3,3-3s3,1.35,3,3C10,13.65,8.65,15,7,15z\"/></g>";

        [Inject]
        private IBaseAppConfigurationViewModel viewModel { get; set; }

        private SettingsCategoriesDM _category = SettingsCategoriesDM.Licenses;
        /// <summary>
        /// Null means no upload has been tried yet, and BuildLicenseContent then renders no status
        /// line; OnInputFileChange sets it to the success or failure text.
        /// </summary>
        private string _licenseUploadMessage = null;
        private Color _licenseUploadMessageColor = MudBlazor.Color.Default;

        [Parameter]
        [EditorRequired]
        public RemoteAppSettingsDM EffectiveAppSettings { get; set; }

        [Parameter]
        public bool ForGroupSettings { get; set; }

        /// <summary>
        /// Falls back to a fresh empty dictionary when any link in the chain is null, so the row
        /// loop in BuildLicenseContent renders nothing instead of throwing.
        /// </summary>
        private IDictionary<string,LicenseBaseDM> _licenses => EffectiveAppSettings?.Licenses?.EffectiveValue?.Licenses ?? new Dictionary<string, LicenseBaseDM>();
        /// <summary>
        /// Converts the expiry to local time and formats it with the current culture; a missing key
        /// or expiry shows Strings.None.
        /// </summary>
        private string _licenseExpiryString => EffectiveAppSettings?.Licenses?.EffectiveValue?.Expiry?.LocalDateTime.ToString() ?? Strings.None;
        /// <summary>
        /// The ?? binds tighter than ?:, so this reads (IsValid ?? false) ? Default : Error; a
        /// missing license or IsValid of null shows the expiry in the error color.
        /// </summary>
        private Color _licenseExpiryColor => EffectiveAppSettings?.Licenses?.EffectiveValue?.IsValid ?? false ? Color.Default : Color.Error;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<MudPaper>(2);
                formBuilder.AddComponentParameter(3, "Class", "pa-4");
                formBuilder.AddAttribute(4, "ChildContent", (RenderFragment)BuildPaperContent);
                formBuilder.CloseComponent();
            }));
            // Stores the rendered MudForm in FormRef once the render completes, so the base form
            // can reach it.
            builder.AddComponentReferenceCapture(5, value => FormRef = (MudForm)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each RenderFragment restarts its sequence numbers at 0, so numbers may repeat across
        /// these builder methods without clashing.
        /// </summary>
        private void BuildPaperContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<InputFile>(0);
            // This id must match the label's "for" in BuildHeader, which is why both are built
            // from the same "uploadInput" argument; the input stays hidden and is opened only
            // through that label.
            builder.AddComponentParameter(1, "id", BuildId("uploadInput"));
            builder.AddComponentParameter(2, "style", "display:none");
            // A callback created with this component as receiver makes Blazor re-render the
            // component after OnInputFileChange finishes, which is how the status message appears.
            builder.AddComponentParameter(3, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChange));
            builder.AddComponentParameter(4, "accept", ".txt,application/json");
            builder.CloseComponent();

            builder.OpenComponent<MudStack>(5);
            builder.AddComponentParameter(6, "Row", true);
            builder.AddComponentParameter(7, "Justify", (Justify?)Justify.SpaceBetween);
            builder.AddComponentParameter(8, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildHeader);
            builder.CloseComponent();

            builder.OpenComponent<AppConfigurationSettingItem.AppConfigurationSettingItem<LicenseKeyDM>>(10);
            builder.AddComponentParameter(11, "EffectiveAppSetting", EffectiveAppSettings?.Licenses);
            builder.AddComponentParameter(12, "Key", "Licenses");
            builder.AddComponentParameter(13, "Category", _category);
            builder.AddComponentParameter(14, "ForGroupSettings", ForGroupSettings);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)BuildLicenseContent);
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SettingsTitle>(0);
            builder.AddComponentParameter(1, "Title", Strings.Licenses);
            builder.AddComponentParameter(2, "Icon", LicenseIcon);
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(3);
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(4);
            builder.AddComponentParameter(5, "Class", "mb-6");
            builder.AddComponentParameter(6, "id", BuildId("uploadBtn"));
            // Rendering the button as a label with "for" set to the hidden input's id makes a
            // click open the browser's file picker for that input.
            builder.AddComponentParameter(7, "HtmlTag", "label");
            builder.AddComponentParameter(8, "Variant", Variant.Filled);
            builder.AddComponentParameter(9, "Color", Color.Info);
            builder.AddComponentParameter(10, "Style", "background-color:var(--mud-palette-info-darken);");
            builder.AddComponentParameter(11, "for", BuildId("uploadInput"));
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(13, Strings.Upload)));
            builder.CloseComponent();
        }

        private void BuildLicenseContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddComponentParameter(2, "Justify", (Justify?)Justify.SpaceBetween);
            builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(expiryBuilder =>
            {
                expiryBuilder.OpenComponent<MudText>(5);
                expiryBuilder.AddComponentParameter(6, "Class", "mb-4");
                expiryBuilder.AddComponentParameter(7, "Color", _licenseExpiryColor);
                expiryBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(9, Strings.ExpiryDate)));
                expiryBuilder.CloseComponent();

                expiryBuilder.OpenComponent<MudText>(10);
                expiryBuilder.AddComponentParameter(11, "Class", "mb-4");
                expiryBuilder.AddComponentParameter(12, "Color", _licenseExpiryColor);
                expiryBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(14, _licenseExpiryString)));
                expiryBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // Every row uses the same sequence numbers, as is normal for loop output; one MudStack
            // row per dictionary entry, in the dictionary's enumeration order.
            foreach (var license in _licenses)
            {
                builder.OpenComponent<MudStack>(15);
                builder.AddComponentParameter(16, "Row", true);
                builder.AddComponentParameter(17, "Justify", (Justify?)Justify.SpaceBetween);
                builder.AddComponentParameter(18, "AlignItems", (AlignItems?)AlignItems.Center);
                builder.AddAttribute(19, "ChildContent", (RenderFragment)(rowBuilder => BuildLicenseRow(rowBuilder, license)));
                builder.CloseComponent();
            }

            if (_licenseUploadMessage != null)
            {
                builder.OpenComponent<MudText>(20);
                builder.AddComponentParameter(21, "Class", "mt-4");
                builder.AddComponentParameter(22, "Color", _licenseUploadMessageColor);
                builder.AddAttribute(23, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(24, _licenseUploadMessage)));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// The key is always shown; only bool and int licenses get a value control, so a license of
        /// any other type renders as its key alone.
        /// </summary>
        private void BuildLicenseRow(RenderTreeBuilder builder, KeyValuePair<string, LicenseBaseDM> license)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(2, license.Key)));
            builder.CloseComponent();

            if (license.Value is LicenseDM<bool> boolLicense)
            {
                // A read-only checkbox, so the flag can be seen but not toggled here.
                builder.OpenComponent<MudCheckBox<bool>>(3);
                builder.AddComponentParameter(4, "Class", "mr-n4");
                builder.AddComponentParameter(5, "Value", boolLicense.Value);
                builder.AddComponentParameter(6, "Color", Color.Info);
                builder.AddComponentParameter(7, "ReadOnly", true);
                builder.CloseComponent();
            }
            else if (license.Value is LicenseDM<int> intLicense)
            {
                // The "Users" entry is shown as current usage over the limit, e.g. ActiveUserCount
                // 7 with a value of 10 renders "7/10"; every other int license shows just its
                // number.
                if (license.Key == "Users")
                {
                    builder.OpenComponent<MudText>(8);
                    builder.AddComponentParameter(9, "Class", "mb-4");
                    builder.AddAttribute(10, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(11, viewModel.ActiveUserCount.ToString());
                        textBuilder.AddContent(12, "/");
                        textBuilder.AddContent(13, intLicense.Value.ToString());
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MudText>(14);
                    builder.AddComponentParameter(15, "Class", "mb-4");
                    builder.AddAttribute(16, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(17, intLicense.Value)));
                    builder.CloseComponent();
                }
            }
        }

        protected override void OnInitialized()
        {
            // Tracking is set up before and after the view model is bound as the binding context,
            // in that order.
            InitializeTracking("forms", "licenseSettings");
            SetBindingContext(viewModel);

            InitializeTracking("licenseSettings");
        }

        private async Task OnInputFileChange(InputFileChangeEventArgs e)
        {
            // Reads at most 500 × 1024 = 512,000 bytes from the chosen file.
            using var stream = e.File.OpenReadStream(500 * 1024);
            using var ms = new StreamReader(stream);
            try
            {
                if (EffectiveAppSettings?.Licenses != null)
                {
                    // Property names match case-insensitively, so "isSigned" and "IsSigned" in the
                    // JSON both bind.
                    var license = JsonSerializer.Deserialize<LicenseKeyDM>(await ms.ReadToEndAsync(), new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    // A key is accepted only if it parsed to a non-null object that is both signed
                    // and valid; any other outcome throws so the catch below reports failure. An
                    // accepted key replaces the effective value, which the expiry and license rows
                    // read on the next render.
                    if(license != null && license.IsSigned && license.IsValid)
                        EffectiveAppSettings.Licenses.EffectiveValue = license;
                    else 
                        throw new InvalidOperationException();
                }

                _licenseUploadMessage = Strings.LicenseKeyUploadSuccess;
                _licenseUploadMessageColor = Color.Info;
            }
            catch (Exception)
            {
                _licenseUploadMessage = Strings.LicenseKeyUploadFailed;
                _licenseUploadMessageColor = Color.Error;
            }

        }

        /// <summary>
        /// Has no cleanup of its own and passes disposal to the base form.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }
    }
}
