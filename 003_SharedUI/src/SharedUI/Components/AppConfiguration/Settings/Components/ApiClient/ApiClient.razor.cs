/*
 * Code-behind for a settings form that edits an API client held by a bound view model. On init it
 * calls InitializeTracking and binds to the view model; save and delete forward to the view
 * model's commands. Save is disabled when the required, URL or grant-type checks fail, where each
 * check returns a list of messages and an empty list means valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.ApiClient;
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.Services.Models.ApiClient;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.ApiClient;

public partial class ApiClient : NowComponent, IDisposable
{
    [Parameter] public required IApiClientViewModel ViewModel { get; set; }

    /// <summary>
    /// Label follows IsCreateEnabled: create wording when true, update wording otherwise.
    /// </summary>
    private string SaveLabel => ViewModel.IsCreateEnabled ? Strings.ApiClientCreate : Strings.ApiClientUpdate;

    public string GrantTypes = "Select";

    protected override void OnInitialized()
    {
        InitializeTracking("apiClient", new[] { "apiClient" });
        SetBindingContext(ViewModel);
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    private void Save()
    {
        ViewModel.SaveCommand.Execute(null);
    }

    private bool IsPostLogoutRedirectUrlsInvalid()
    {
        foreach(var url in ViewModel.PostLogoutRedirectUrls)
        {
            // A blank entry also counts as invalid, because UriCheck reports it as Required.
            if (UriCheck(url.Value).Any()) return true;
        }
        return false;
    }

    private bool IsRedirectUrlsInvalid()
    {
        foreach(var url in ViewModel.RedirectUrls)
        {
            if (UriCheck(url.Value).Any()) return true;
        }
        return false;
    }

    private bool IsSaveDisabled()
    {
        // Checks run in order and the first failure disables saving.
        if(RequiredCheck(ViewModel.Name).Count() != 0) return true;

        // Grant types are joined into one string, so an empty collection joins to "" and fails the
        // required check.
        if(RequiredCheck(string.Join(',',ViewModel.GrantTypes)).Count() != 0) return true;
        if (IsPostLogoutRedirectUrlsInvalid()) return true;
        if (IsRedirectUrlsInvalid()) return true;
        if (IsAuthCodeConfigInvalid()) return true;
        // Saving is disabled when neither create nor update is enabled.
        if(!ViewModel.IsCreateEnabled && !ViewModel.IsUpdateEnabled) return true;
        return false;
    }

    private void Delete()
    {
        ViewModel.DeleteCommand.Execute(null);
    }

    private IEnumerable<string> RequiredCheck(string arg)
    {
        var result = new List<string>();
        if (string.IsNullOrEmpty(arg))
        {
            result.Add(Strings.Required);
        }

        return result;
    }

    private IEnumerable<string> UriCheck(string arg)
    {
        var result = new List<string>();
        if (!string.IsNullOrEmpty(arg))
        {
            try
            {
                // The Uri constructor throws on strings it cannot parse as an absolute URI, such
                // as a host and path without a scheme.
                new Uri(arg);
            }
            catch (Exception)
            {
                result.Add(Strings.InvalidUrl);
            }
        }
        else
        {
            result.Add(Strings.Required);
        }

        return result;
    }
    private bool IsAuthCodeConfigInvalid()
    {
        // Contains matches a whole grant-type entry, so choosing "Authorization Code" with no
        // redirect URLs makes this true.
        return ViewModel.GrantTypes.Contains("Authorization Code") && !ViewModel.RedirectUrls.Any();
    }
}
