/*
 * Represents the remote settings as EffectiveAppSettingDM properties, each tagged with a
 * RemoteSettingDM attribute that names its localized descriptor and, optionally, a static method
 * that turns the raw value into display text. GetChangesAppliedToCategory reflects over those
 * properties, keeps the ones whose Category matches and that are group-configurable, and turns
 * each into a SettingChange. InitializeAppliedChangesToGroupSettings fills every category's group
 * list and its Local twin from the same state. UpdateLocalAppliedChangesToGroupSettings later
 * refreshes one Local list on its own, and HasGroupChanges looks only at the group lists. The
 * lists reflect the setting objects as they are when these methods run.
 */
using Selrodex.UnifiedClient.Resources;
using static Selrodex.UnifiedClient.Resources.Strings.KnowledgeCollections;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Camera;
using Selrodex.UnifiedClient.ViewModels.Models.Licenses;
using System.Reflection;

namespace Selrodex.UnifiedClient.ViewModels;

public class RemoteAppSettingsDM
{
    #region Homepage

    /// <summary>
    /// Written as [RemoteSettingDM(...)], C# resolves it to RemoteSettingDMAttribute; the named
    /// Strings property supplies the row label through GetSettingDescriptor.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.SharePointDocumentLibraryUrl))]
    public EffectiveAppSettingDM<string> KnowledgeCaptureDriveUrl
    {
        get => knowledgeCaptureDriveUrl;
        set
        {
            knowledgeCaptureDriveUrl = value;
            if (KnowledgeCaptureDriveUrl is not null)
            {
                // Setting Key runs the lookup inside EffectiveAppSettingDM.Key on the assigned
                // instance itself, so its Category, IsGroupConfigurable and FeatureFlag come from
                // this fixed key; that lookup only happens if the instance's Category is still
                // GroupSettings here. A null assignment skips it.
                KnowledgeCaptureDriveUrl.Key = "KnowledgeCollectionServiceSettings:KnowledgeCaptureDriveId";
            }
        }
    }

    private EffectiveAppSettingDM<string> knowledgeCaptureDriveUrl;

    /// <summary>
    /// Auto-properties like this one add no key of their own, so they match a category only if the
    /// assigned object already carries its category metadata.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.UseOnlyDelegatedPermissionsForSharePointRead))]
    public EffectiveAppSettingDM<bool> UseOnlyDelegatedPermissionsForSharePointRead { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.UseOnlyDelegatedPermissionsForSharePointWrite))]
    public EffectiveAppSettingDM<bool> UseOnlyDelegatedPermissionsForSharePointWrite { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.AutoTagImages))]
    public EffectiveAppSettingDM<bool> AutoTagImages { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.EnableLocationOnImages))]
    public EffectiveAppSettingDM<bool> EnableLocationOnImages { get; set; }

    /// <summary>
    /// CollectionsTerm is one of the five value types GetChangesAppliedToCategory tests for, and it
    /// is shown with its ToString() result.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.CollectionsLabelDescriptor))]
    public EffectiveAppSettingDM<CollectionsTerm> CollectionsTerm { get; set; }

    #endregion

    #region Permissions

    /// <summary>
    /// CameraFlashDM values are matched by their own branch in GetChangesAppliedToCategory and
    /// displayed through ToString().
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.CameraFlash))]
    public EffectiveAppSettingDM<CameraFlashDM> AllowFlashWhenTakingImages { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.TeamsAdHocCalling))]
    public EffectiveAppSettingDM<bool> TeamsAdHocCallingEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.VideoClips))]
    public EffectiveAppSettingDM<bool> VideoClipsEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Flashlight))]
    public EffectiveAppSettingDM<bool> FlashlightEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Recording))]
    public EffectiveAppSettingDM<bool> CallRecordingEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.InviteOnly))]
    public EffectiveAppSettingDM<bool> MeetingInviteOnly { get; set; }

    /// <summary>
    /// MeetingGuestsAllowedDM likewise has its own branch and is displayed through ToString()
    /// rather than a localized label.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.AllowGuests))]
    public EffectiveAppSettingDM<MeetingGuestsAllowedDM> MeetingGuestsAllowed { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.DirectorySearch))]
    public EffectiveAppSettingDM<bool> DirectorySearchEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Captions))]
    public EffectiveAppSettingDM<bool> ClosedCaptionsEnabled { get; set; }

    /// <summary>
    /// The converter is looked up as a static
    /// LanguageStrings.GetStringResourceForLanguageCode(string), so a non-empty language code is
    /// shown as whatever that method returns, or unchanged if it returns null.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.SystemCallLanguage), displayValueConverterClassType: typeof(LanguageStrings), displayValueConverterMethodName: nameof(LanguageStrings.GetStringResourceForLanguageCode))]
    public EffectiveAppSettingDM<string> ClosedCaptionsSpokenLanguage { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Translation))]
    public EffectiveAppSettingDM<bool> ClosedCaptionsTranslationEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.PerUserSpokenLanguage))]
    public EffectiveAppSettingDM<bool> CustomClosedCaptionsEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Transcription))]
    public EffectiveAppSettingDM<bool> TranscriptionEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Summarization))]
    public EffectiveAppSettingDM<bool> SummarizationEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.EndOfCallNotes))]
    public EffectiveAppSettingDM<bool> EndOfCallNotesEnabled { get; set; }

    #endregion

    #region Intelligent Document Access

    /// <summary>
    /// With IdaSelectedDocumentSourcesJson as additional params, the converter must be a static
    /// ToDisplayString taking the raw JSON string plus the document source list passed into the
    /// change methods.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.SelectedIdaDocumentSources), displayValueConverterClassType: typeof(SelectedIdaDocumentSourcesDM), displayValueConverterMethodName: nameof(SelectedIdaDocumentSourcesDM.ToDisplayString), displayValueConverterAdditionalParams: DisplayValueConverterAdditionalParams.IdaSelectedDocumentSourcesJson)]
    public EffectiveAppSettingDM<string> IdaSelectedDocumentSourcesJson { get; set; }

    /// <summary>
    /// No converter is named, so this JSON string is displayed raw, or as the blank marker when
    /// empty.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.AllIdaDocumentSources))]
    public EffectiveAppSettingDM<string> IdaAllDocumentSourcesJson { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Chats))]
    public EffectiveAppSettingDM<bool> IdaUseChatEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Calls))]
    public EffectiveAppSettingDM<bool> IdaUseCallEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Collections))]
    public EffectiveAppSettingDM<bool> IdaUseCollectionEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Images))]
    public EffectiveAppSettingDM<bool> IdaUseImageEnabled { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Documents))]
    public EffectiveAppSettingDM<bool> IdaUseDocumentEnabled { get; set; }

    #endregion

    #region Reports

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.CallSummary))]
    public EffectiveAppSettingDM<bool> ReportsIncludeCallSummary { get; set; }

    /// <summary>
    /// This uses the same EndOfCallNotes resource as EndOfCallNotesEnabled, and
    /// ReportsIncludeImages below shares Images with IdaUseImageEnabled, so such pairs carry
    /// identical descriptor text.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.EndOfCallNotes))]
    public EffectiveAppSettingDM<bool> ReportsIncludeCallNotes { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Images))]
    public EffectiveAppSettingDM<bool> ReportsIncludeImages { get; set; }

    #endregion

    #region Calls

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.InstantMeetings))]
    public EffectiveAppSettingDM<bool> InstantMeetings { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.ScheduledMeetings))]
    public EffectiveAppSettingDM<bool> ScheduledMeetings { get; set; }

    #endregion

    #region Custom Messages

    /// <summary>
    /// HomePageCustomizationSettingsDM.ToDisplayString is called with just the JSON string, since
    /// no additional params are set.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.HomepageLayout), displayValueConverterClassType: typeof(HomePageCustomizationSettingsDM), displayValueConverterMethodName: nameof(HomePageCustomizationSettingsDM.ToDisplayString))]
    public EffectiveAppSettingDM<string> HomepageCustomizationJson { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.CustomMessages))]
    public EffectiveAppSettingDM<string> CustomMessagesSettingsJson { get; set; }

    #endregion

    #region App Info

    /// <summary>
    /// LicenseKeyDM is not among the value types GetChangesAppliedToCategory tries, so this setting
    /// never yields a SettingChange even when its category matches.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.Licenses))]
    public EffectiveAppSettingDM<LicenseKeyDM> Licenses { get; set; }

    #endregion

    #region Advanced

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.MediaProfile))]
    public EffectiveAppSettingDM<string> SelectedMediaProfileName { get; set; }

    [RemoteSettingDM(stringsPropertyName: nameof(Strings.CustomMediaProfiles))]
    public EffectiveAppSettingDM<string> CustomMediaProfilesSettingsJson { get; set; }

    #endregion

    #region Remote Control: Visibility, enabled, profile

    /// <summary>
    /// Like the other bool settings, these remote-control flags show as True or False in a change
    /// list when group-configurable.
    /// </summary>
    [RemoteSettingDM(stringsPropertyName: nameof(Strings.RemoteMicrophoneControlSettingDescription))]
    public EffectiveAppSettingDM<bool> RemoteParticipantMicrophoneControlEnabled { get; set; }


    [RemoteSettingDM(stringsPropertyName: nameof(Strings.RemoteCameraControlSettingDescription))]
    public EffectiveAppSettingDM<bool> RemoteParticipantCameraControlEnabled { get; set; }


    [RemoteSettingDM(stringsPropertyName: nameof(Strings.RemoteRecordingControlSettingDescription))]
    public EffectiveAppSettingDM<bool> RemoteParticipantRecordingControlEnabled { get; set; }


    [RemoteSettingDM(stringsPropertyName: nameof(Strings.RemoteFlashlightControlSettingDescription))]
    public EffectiveAppSettingDM<bool> RemoteParticipantFlashlightControlEnabled { get; set; }

    #endregion

    #region Group Settings Changes

    /// <summary>
    /// Each category has a group list, which this class assigns only in
    /// InitializeAppliedChangesToGroupSettings, and a Local list that
    /// UpdateLocalAppliedChangesToGroupSettings can rebuild separately. Both start empty, so
    /// HasGroupChanges and the UI can read them before initialization.
    /// </summary>
    public List<SettingChange> HomepageChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> LocalHomepageChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> PermissionsChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> LocalPermissionsChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> IdaChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> LocalIdaChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> CollectionsChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> LocalCollectionsChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> ReportsChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> LocalReportsChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> CallChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> LocalCallChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> CustomMessagesChanges { get; set; } = new List<SettingChange>();
    public List<SettingChange> LocalCustomMessagesChanges { get; set; } = new List<SettingChange>();

    /// <summary>
    /// Both passes read the same current setting values, so right after this call each Local list
    /// holds the same entries as its group list, but in a separate list instance.
    /// </summary>
    public void InitializeAppliedChangesToGroupSettings(DisplayValueConverterAdditionalParamsSources displayValueConverterAdditionalParamsSources)
    {
        HomepageChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Homepage, displayValueConverterAdditionalParamsSources);
        PermissionsChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Permissions, displayValueConverterAdditionalParamsSources);
        IdaChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Ida, displayValueConverterAdditionalParamsSources);
        CollectionsChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Collections, displayValueConverterAdditionalParamsSources);
        ReportsChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Reports, displayValueConverterAdditionalParamsSources);
        CallChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Calls, displayValueConverterAdditionalParamsSources);
        CustomMessagesChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.CustomMessages, displayValueConverterAdditionalParamsSources);

        UpdateLocalAppliedChangesToGroupSettings(SettingsCategoriesDM.Homepage, displayValueConverterAdditionalParamsSources);
        UpdateLocalAppliedChangesToGroupSettings(SettingsCategoriesDM.Permissions, displayValueConverterAdditionalParamsSources);
        UpdateLocalAppliedChangesToGroupSettings(SettingsCategoriesDM.Ida, displayValueConverterAdditionalParamsSources);
        UpdateLocalAppliedChangesToGroupSettings(SettingsCategoriesDM.Collections, displayValueConverterAdditionalParamsSources);
        UpdateLocalAppliedChangesToGroupSettings(SettingsCategoriesDM.Reports, displayValueConverterAdditionalParamsSources);
        UpdateLocalAppliedChangesToGroupSettings(SettingsCategoriesDM.Calls, displayValueConverterAdditionalParamsSources);
        UpdateLocalAppliedChangesToGroupSettings(SettingsCategoriesDM.CustomMessages, displayValueConverterAdditionalParamsSources);
    }

    /// <summary>
    /// This method gets the Group Settings and sets the Local Changes for display in UI.
    /// </summary>
    public void UpdateLocalAppliedChangesToGroupSettings(SettingsCategoriesDM category, DisplayValueConverterAdditionalParamsSources displayValueConverterAdditionalParamsSources)
    {
        // Each case rebuilds one Local list from scratch and replaces the old instance; categories
        // without a Local list, such as GroupSettings, fall to default and change nothing.
        switch (category)
        {
            case SettingsCategoriesDM.Homepage:
                LocalHomepageChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Homepage, displayValueConverterAdditionalParamsSources);
                break;
            case SettingsCategoriesDM.Permissions:
                LocalPermissionsChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Permissions, displayValueConverterAdditionalParamsSources);
                break;
            case SettingsCategoriesDM.Ida:
                LocalIdaChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Ida, displayValueConverterAdditionalParamsSources);
                break;
            case SettingsCategoriesDM.Collections:
                LocalCollectionsChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Collections, displayValueConverterAdditionalParamsSources);
                break;
            case SettingsCategoriesDM.Reports:
                LocalReportsChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Reports, displayValueConverterAdditionalParamsSources);
                break;
            case SettingsCategoriesDM.Calls:
                LocalCallChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.Calls, displayValueConverterAdditionalParamsSources);
                break;
            case SettingsCategoriesDM.CustomMessages:
                LocalCustomMessagesChanges = GetChangesAppliedToCategory(SettingsCategoriesDM.CustomMessages, displayValueConverterAdditionalParamsSources);
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Only the group lists count, so rebuilding Local lists never changes this value until
    /// InitializeAppliedChangesToGroupSettings runs again.
    /// </summary>
    public bool HasGroupChanges => HomepageChanges.Count > 0 || PermissionsChanges.Count > 0 || IdaChanges.Count > 0 || CollectionsChanges.Count > 0 || ReportsChanges.Count > 0 || CallChanges.Count > 0 || CustomMessagesChanges.Count > 0;

    /// <summary>
    /// Reflects over this type's public properties on every call. Entries come out in the order
    /// reflection returns the properties, which need not be declaration order. An empty list means
    /// no assigned, group-configurable setting of a handled type belongs to the category.
    /// </summary>
    private List<SettingChange> GetChangesAppliedToCategory(SettingsCategoriesDM category, DisplayValueConverterAdditionalParamsSources displayValueConverterAdditionalParamsSources)
    {
        List<SettingChange> changes = new();
        var properties = typeof(RemoteAppSettingsDM).GetProperties();
        foreach (PropertyInfo property in properties)
        {
            var attribute = property.GetCustomAttribute<RemoteSettingDMAttribute>();
            // Properties without the attribute, such as the change lists and HasGroupChanges, are
            // skipped here.
            if (attribute != null && attribute.StringsPropertyName != null)
            {
                // Unassigned setting properties are null and produce no entry.
                object settingAsObject = property.GetValue(this, null);
                if (settingAsObject != null)
                {
                    // The descriptor is looked up before the type tests, so the localizer is
                    // queried even for settings that end up not matching.
                    var settingDescriptor = attribute.GetSettingDescriptor();
                    // Each test requires the exact generic type plus a matching Category and
                    // IsGroupConfigurable; a property has one value type, so at most one branch
                    // can match, and continue moves to the next property. Strings take their own
                    // path because they may need a converter and the blank marker.
                    if (CanParseObjectToEffectiveAppSettingDM(settingAsObject, category, out EffectiveAppSettingDM<string> effectiveStringSetting))
                    {
                        AddStringEffectiveAppSettingChange(attribute, effectiveStringSetting, settingDescriptor, changes, displayValueConverterAdditionalParamsSources);
                        continue;
                    }

                    if (CanParseObjectToEffectiveAppSettingDM(settingAsObject, category, out EffectiveAppSettingDM<bool> effectiveBooleanSetting))
                    {
                        // bool.ToString() gives "True" or "False", not localized text.
                        changes.Add(new SettingChange()
                        {
                            Descriptor = settingDescriptor,
                            DisplayValue = effectiveBooleanSetting.EffectiveValue.ToString(),
                        });
                        continue;
                    }

                    if (CanParseObjectToEffectiveAppSettingDM(settingAsObject, category, out EffectiveAppSettingDM<CollectionsTerm> effectiveCollectionsTerm))
                    {
                        changes.Add(new SettingChange()
                        {
                            Descriptor = settingDescriptor,
                            DisplayValue = effectiveCollectionsTerm.EffectiveValue.ToString(),
                        });
                        continue;
                    }

                    if (CanParseObjectToEffectiveAppSettingDM(settingAsObject, category, out EffectiveAppSettingDM<MeetingGuestsAllowedDM> effectiveAllowMeetingGuests))
                    {
                        changes.Add(new SettingChange()
                        {
                            Descriptor = settingDescriptor,
                            DisplayValue = effectiveAllowMeetingGuests.EffectiveValue.ToString(),
                        });
                        continue;
                    }

                    if (CanParseObjectToEffectiveAppSettingDM(settingAsObject, category, out EffectiveAppSettingDM<CameraFlashDM> effectiveFlashWhenTakingImages))
                    {
                        changes.Add(new SettingChange()
                        {
                            Descriptor = settingDescriptor,
                            DisplayValue = effectiveFlashWhenTakingImages.EffectiveValue.ToString(),
                        });
                        continue;
                    }
                }
            }
        }

        return changes;
    }

    /// <summary>
    /// Builds the display text in three stages: the raw value, an optional converter, then a blank
    /// marker if the result is still empty. The converter needs a non-empty value plus both a type
    /// and a method name. Example: an EffectiveValue of null or "" skips the converter and is shown
    /// as "&lt;" + Strings.Blank + "&gt;".
    /// </summary>
    private void AddStringEffectiveAppSettingChange(RemoteSettingDMAttribute attributes, EffectiveAppSettingDM<string> effectiveStringSetting, string descriptor, List<SettingChange> changes, DisplayValueConverterAdditionalParamsSources displayValueConverterAdditionalParamsSources)
    {
        string result = string.Empty;
        if (effectiveStringSetting.EffectiveValue != null)
        {
            result = effectiveStringSetting.EffectiveValue.ToString();
        }

        if (result != string.Empty && attributes.DisplayValueConverterClassType is not null && !string.IsNullOrEmpty(attributes.DisplayValueConverterMethodName))
        {
            var args = new Object[] { result };
            // By default the converter is matched as taking a single string parameter.
            var parameterTypes = new Type[] { typeof(string) };

            if (attributes.DisplayValueConverterAdditionalParams is not DisplayValueConverterAdditionalParams.None)
            {
                switch (attributes.DisplayValueConverterAdditionalParams)
                {
                    case DisplayValueConverterAdditionalParams.IdaSelectedDocumentSourcesJson:
                        args = new Object[] { result, displayValueConverterAdditionalParamsSources.IdaDocumentSourceSettings };
                        // GetMethod matches the second parameter against the list's runtime type,
                        // so IdaDocumentSourceSettings must be non-null here and the converter's
                        // second parameter must accept that type.
                        parameterTypes = new Type[] { typeof(string), displayValueConverterAdditionalParamsSources.IdaDocumentSourceSettings.GetType()};
                        break;
                    default:
                        break;
                }
            }

            // If GetMethod finds no public method with these parameter types, the raw value is
            // kept. Invoke passes no target, so the converter has to be static.
            if (attributes.DisplayValueConverterClassType.GetMethod(attributes.DisplayValueConverterMethodName, parameterTypes) is { } method )
            {
                // A converter that returns null or a non-string leaves the raw value in place.
                result = method.Invoke(null, args) as string ?? result;
            }
        }

        if (result == string.Empty)
        {
            result = "<" + Strings.Blank + ">";
        }

        changes.Add(new SettingChange()
        {
            Descriptor = descriptor,
            DisplayValue = result,
        });
    }

    /// <summary>
    /// Generic classes have no variance, so only the exact T matches. On failure the out value is a
    /// fresh empty instance rather than null, and callers rely on the bool alone.
    /// </summary>
    static bool CanParseObjectToEffectiveAppSettingDM<T>(object setting, SettingsCategoriesDM category, out EffectiveAppSettingDM<T> effectiveAppSetting)
    {
        if (setting is EffectiveAppSettingDM<T> effAppSetting && effAppSetting.Category == category && effAppSetting.IsGroupConfigurable)
        {
            effectiveAppSetting = effAppSetting;
            return true;
        }

        effectiveAppSetting = new EffectiveAppSettingDM<T>();
        return false;
    }

    #endregion

    /// <summary>
    /// Bundles extra inputs that some display converters need; it carries only the IDA document
    /// source list, set once through the constructor.
    /// </summary>
    public class DisplayValueConverterAdditionalParamsSources
    {
        public List<IBaseIdaDocumentSourceDM> IdaDocumentSourceSettings { get; private set; }
        public DisplayValueConverterAdditionalParamsSources(List<IBaseIdaDocumentSourceDM> idaDocumentSourceSettings)
        {
            IdaDocumentSourceSettings = idaDocumentSourceSettings;
        }
    }
}

/// <summary>
/// Marks a settings property for GetChangesAppliedToCategory; the defaults (empty name, no
/// converter, None) make every argument optional.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
class RemoteSettingDMAttribute : Attribute
{
    public string StringsPropertyName;
    public Type DisplayValueConverterClassType;
    public string DisplayValueConverterMethodName;
    public DisplayValueConverterAdditionalParams DisplayValueConverterAdditionalParams;

    public RemoteSettingDMAttribute(string stringsPropertyName = "", Type displayValueConverterClassType = null, string displayValueConverterMethodName = "", DisplayValueConverterAdditionalParams displayValueConverterAdditionalParams = DisplayValueConverterAdditionalParams.None)
    {
        StringsPropertyName = stringsPropertyName;
        DisplayValueConverterClassType = displayValueConverterClassType;
        DisplayValueConverterMethodName = displayValueConverterMethodName;
        DisplayValueConverterAdditionalParams = displayValueConverterAdditionalParams;
    }

    /// <summary>
    /// Indexes Strings.Localizer by resource name, so a StringsPropertyName with no matching
    /// resource yields whatever the localizer returns for a missing key.
    /// </summary>
    public string GetSettingDescriptor() => Strings.Localizer[StringsPropertyName];
}
