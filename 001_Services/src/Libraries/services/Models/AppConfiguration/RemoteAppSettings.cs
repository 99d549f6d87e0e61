/*
 * Keeps remotely delivered app settings as a flat list of key, text value and group id entries,
 * and exposes each known setting as a typed property that parses the stored text on every read and
 * rewrites it on every write. The protected Get helpers find the first entry with a key and wrap
 * its text in a new EffectiveAppSetting, returning null when the key is absent or the text does
 * not parse. The Set helpers drop every entry with that key before adding one fresh entry. Each
 * typed property is tagged with a setting attribute holding its key, default and category. The
 * reflection helpers read those tags as RemoteSettingAttribute to fill defaults, pick cachable
 * keys, list group-configurable keys per category and look up one key's metadata, while Delta
 * compares another list with this one by key and text.
 */
using Cimpress.DataUri;
using static System.Net.Mime.MediaTypeNames;
using System.Reflection;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.Services.Models.AppConfiguration
{
    /// <summary>
    /// The inherited list of BaseAppSetting entries is the only storage, and the typed properties
    /// hold no state of their own. Setters keep one entry per key, but the inherited Add can still
    /// create duplicates, and then every getter and every FindIndex or Find check sees only the
    /// first of them.
    /// </summary>
    public class RemoteAppSettings : List<BaseAppSetting>
    {
        /// <summary>
        /// Matches keys with ordinary string equality, which is case-sensitive, so "Ida:UseChat"
        /// and "ida:usechat" are different settings; a missing key returns null rather than a
        /// wrapper with empty text.
        /// </summary>
        protected EffectiveAppSetting<string> GetStringValue(string key)
        {
            int index = FindIndex(kvp => kvp?.Key == key);
            // The type pattern also rejects a null element, which the predicate matches when the
            // requested key is itself null, so that case returns null instead of throwing.
            if (index >= 0 && this[index] is BaseAppSetting setting)
            {
                // A fresh wrapper is built on each call, so changing its EffectiveValue does not
                // change the stored entry; only the setters write back to the list.
                return new EffectiveAppSetting<string>() { Key = key, EffectiveValue = setting.Value, GroupId = setting.GroupId };
            }
            return null;
        }
        /// <summary>
        /// bool.TryParse ignores case, so "True", "true" and "TRUE" all give true, but a missing
        /// key or text such as "yes" or "1" yields null rather than false, leaving any fallback to
        /// the caller.
        /// </summary>
        protected EffectiveAppSetting<bool> GetBooleanValue(string key)
        {
            EffectiveAppSetting<string> value = GetStringValue(key);
            // The group id is read from value only after TryParse succeeded, which can only happen
            // when value was not null.
            return bool.TryParse(value?.EffectiveValue, out bool parsedValue) ? new EffectiveAppSetting<bool>() { Key = key, EffectiveValue = parsedValue, GroupId = value.GroupId } : null;
        }

        /// <summary>
        /// Uses the case-sensitive Enum.TryParse overload, so for MeetingGuestsAllowed the text
        /// "Disabled" parses but "disabled" gives null; Enum.TryParse also accepts numeric text
        /// such as "1" even when no member has that value.
        /// </summary>
        protected EffectiveAppSetting<T> GetEnumValue<T>(string key) where T : struct
        {
            EffectiveAppSetting<string> value = GetStringValue(key);
            return !String.IsNullOrEmpty(value?.EffectiveValue) && Enum.TryParse(value.EffectiveValue, out T parsedValue) ? new EffectiveAppSetting<T>() { Key = key, EffectiveValue = parsedValue, GroupId = value.GroupId } : null;
        }

        /// <summary>
        /// Removing every entry with the key before adding keeps repeated sets from piling up
        /// duplicates and moves the setting to the end of the list. A null value is stored as an
        /// entry with null text, so the key still counts as present for HasSettingValueByProperty
        /// and SetNotFoundSettingsToDefault. A null group id is stored as an empty string.
        /// </summary>
        protected void SetStringValue(string key, string value, string groupId)
        {
            RemoveAll(kvp => kvp?.Key == key);
            Add(new BaseAppSetting() { Key = key, Value = value, GroupId = groupId ?? String.Empty });
        }

        /// <summary>
        /// bool.ToString writes "True" or "False", the same text as DefaultTrue and DefaultFalse,
        /// so written values and filled-in defaults read back alike; a null value stores null text,
        /// which reads back as a null setting.
        /// </summary>
        protected void SetBooleanValue(string key, bool? value, string groupId)
        {
            SetStringValue(key, value?.ToString(), groupId ?? String.Empty);
        }

        /// <summary>
        /// The enum is written by name through ToString, the form GetEnumValue parses back; a value
        /// with no named member is written as its number.
        /// </summary>
        protected void SetEnumValue(string key, Enum value, string groupId)
        {
            SetStringValue(key, value?.ToString(), groupId ?? String.Empty);
        }

        /// <summary>
        /// Maps a property name to its setting key through reflection, then reports whether any
        /// entry with that key exists, whether or not its text is null or parsable. The name match
        /// is case-sensitive and covers only public properties; an unknown name or a property
        /// without a RemoteSettingAttribute gives false. For example "DirectorySearchEnabled"
        /// resolves to "Contacts:DirectorySearchEnabled".
        /// </summary>
        public bool HasSettingValueByProperty(string propertyName)
        {
            System.Reflection.PropertyInfo? property = typeof(RemoteAppSettings).GetProperty(propertyName);
            string? key = property?.GetCustomAttribute<RemoteSettingAttribute>()?.Key;
            return !String.IsNullOrEmpty(key) && FindIndex(kvp => kvp?.Key == key) >= 0;
        }

        /// <summary>
        /// Defaults are stored as text and later parsed by the matching getter, so each default
        /// must be text that getter accepts, or the setting reads as null even after defaults are
        /// filled in.
        /// </summary>
        private const string DefaultEmptyString = "";
        private const string DefaultTrue = "True";
        private const string DefaultFalse = "False";

        /// <summary>
        /// Licenses is stored as serialized JSON of a LicenseKey. The attribute relies on the
        /// constructor's optional defaults, so it is not group-configurable, not cachable and has
        /// no feature flag.
        /// </summary>
        [RemoteSetting("Licenses", SettingsCategories.Licenses, DefaultEmptyString)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<LicenseKey> Licenses
        {
            get
            {
                EffectiveAppSetting<string> stringResult = GetStringValue("Licenses");
                // An absent entry or empty text returns null before deserializing, because
                // JsonSerializer.Deserialize throws on empty input.
                if (stringResult == null || string.IsNullOrEmpty(stringResult.Value))
                    return null;
                // Malformed JSON in the stored text makes JsonSerializer.Deserialize throw out of
                // this getter rather than return null.
                return new EffectiveAppSetting<LicenseKey>() { Key = "Licenses", EffectiveValue = System.Text.Json.JsonSerializer.Deserialize<LicenseKey>(stringResult.Value ?? String.Empty), GroupId = stringResult.GroupId };
            }
            set
            {
                // Serializing a null wrapper or a null license produces the JSON text null, so the
                // entry is kept with that text instead of being removed.
                SetStringValue("Licenses", System.Text.Json.JsonSerializer.Serialize(value?.EffectiveValue), value?.GroupId);
            }
        }

        #region KnowledgeCollection
        /// <summary>
        /// DefaultCollectionsTerm must be spelled exactly as a CollectionsTerm member name, because
        /// CollectionsTerm reads through the case-sensitive GetEnumValue.
        /// </summary>
        private const string DefaultCollectionsTerm = "Cases";

        /// <summary>
        /// The drive id is returned as raw text with no check of its form. Once defaults are filled
        /// in, the empty default reads back as an empty string rather than null.
        /// </summary>
        [GroupConfigurableRemoteSetting("KnowledgeCollectionServiceSettings:KnowledgeCaptureDriveId", SettingsCategories.Collections, DefaultEmptyString)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<string> KnowledgeCaptureDriveId
        {
            get
            {
                return GetStringValue("KnowledgeCollectionServiceSettings:KnowledgeCaptureDriveId");
            }
            set
            {
                SetStringValue("KnowledgeCollectionServiceSettings:KnowledgeCaptureDriveId", value?.EffectiveValue, value?.GroupId);
            }
        }

        /// <summary>
        /// An unparsable stored name yields null here, not DefaultCollectionsTerm; the default only
        /// applies when the entry is missing and SetNotFoundSettingsToDefault runs.
        /// </summary>
        [GroupConfigurableRemoteSetting("KnowledgeCollectionServiceSettings:CollectionsTerm", SettingsCategories.Collections, DefaultCollectionsTerm, "", true)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<Selrodex.UnifiedClient.Resources.Strings.KnowledgeCollections.CollectionsTerm> CollectionsTerm
        {
            get
            {
                return GetEnumValue<Selrodex.UnifiedClient.Resources.Strings.KnowledgeCollections.CollectionsTerm>("KnowledgeCollectionServiceSettings:CollectionsTerm");
            }
            set
            {
                SetEnumValue("KnowledgeCollectionServiceSettings:CollectionsTerm", value?.EffectiveValue, value?.GroupId);
            }
        }

        /// <summary>
        /// The read and write flags are separate keys with separate entries, so setting one leaves
        /// the other untouched; both take "True" when filled from their attributes.
        /// </summary>
        [GroupConfigurableRemoteSetting("KnowledgeCollectionServiceSettings:UseOnlyDelegatedPermissionsForSharePointRead", SettingsCategories.Collections, DefaultTrue, "", false)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> UseOnlyDelegatedPermissionsForSharePointRead
        {
            get
            {
                return GetBooleanValue("KnowledgeCollectionServiceSettings:UseOnlyDelegatedPermissionsForSharePointRead");
            }
            set
            {
                SetBooleanValue("KnowledgeCollectionServiceSettings:UseOnlyDelegatedPermissionsForSharePointRead", value?.EffectiveValue, value?.GroupId);
            }
        }

        [GroupConfigurableRemoteSetting("KnowledgeCollectionServiceSettings:UseOnlyDelegatedPermissionsForSharePointWrite", SettingsCategories.Collections, DefaultTrue, "", false)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> UseOnlyDelegatedPermissionsForSharePointWrite
        {
            get
            {
                return GetBooleanValue("KnowledgeCollectionServiceSettings:UseOnlyDelegatedPermissionsForSharePointWrite");
            }
            set
            {
                SetBooleanValue("KnowledgeCollectionServiceSettings:UseOnlyDelegatedPermissionsForSharePointWrite", value?.EffectiveValue, value?.GroupId);
            }
        }

        /// <summary>
        /// Unlike its neighbours, this setting uses RemoteSetting with isGroupConfigurable false
        /// and FeatureFlags.CallTranscription as its feature flag, and GetCustomSettingAttributes
        /// reports exactly these for this key.
        /// </summary>
        [RemoteSetting("KnowledgeCollectionServiceSettings:AutoTagImages", SettingsCategories.Collections, DefaultFalse, false, FeatureFlags.CallTranscription)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> AutoTagImages
        {
            get
            {
                return GetBooleanValue("KnowledgeCollectionServiceSettings:AutoTagImages");
            }
            set
            {
                SetBooleanValue("KnowledgeCollectionServiceSettings:AutoTagImages", value?.EffectiveValue, value?.GroupId);
            }
        }

        [GroupConfigurableRemoteSetting("KnowledgeCollectionServiceSettings:EnableLocationOnImages", SettingsCategories.Collections, DefaultFalse, "", false)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> EnableLocationOnImages
        {
            get
            {
                return GetBooleanValue("KnowledgeCollectionServiceSettings:EnableLocationOnImages");
            }
            set
            {
                SetBooleanValue("KnowledgeCollectionServiceSettings:EnableLocationOnImages", value?.EffectiveValue, value?.GroupId);
            }
        }

        private const string DefaultFlashAuto = "Auto";

        /// <summary>
        /// DefaultFlashAuto must match a CameraFlash member name exactly for the filled-in default
        /// to parse; otherwise this property reads as null even after defaults are set.
        /// </summary>
        [GroupConfigurableRemoteSetting("KnowledgeCollectionServiceSettings:AllowFlashWhenTakingImages", SettingsCategories.Collections, DefaultFlashAuto, "", false)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<Models.Camera.CameraFlash> AllowFlashWhenTakingImages
        {
            get
            {
                return GetEnumValue<Models.Camera.CameraFlash>("KnowledgeCollectionServiceSettings:AllowFlashWhenTakingImages");
            }
            set
            {
                SetEnumValue("KnowledgeCollectionServiceSettings:AllowFlashWhenTakingImages", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Built with RemoteSetting and the default isGroupConfigurable false, so it never appears
        /// in GetGroupConfigurableSettingAttributesForCategory, whatever category is asked for.
        /// </summary>
        [RemoteSetting("Logging:ApplicationInsights:ConnectionString", SettingsCategories.NonConfigurable, DefaultEmptyString)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<string> ApplicationInsightsConnectionString
        {
            get
            {
                return GetStringValue("Logging:ApplicationInsights:ConnectionString");
            }
            set
            {
                SetStringValue("Logging:ApplicationInsights:ConnectionString", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Call
        /// <summary>
        /// TeamsAdHocCallingEnabled and CallRecordingEnabled use RemoteSetting without a fourth
        /// argument and so report IsGroupConfigurable false, while VideoClipsEnabled and
        /// FlashlightEnabled use the group-configurable attribute.
        /// </summary>
        [RemoteSetting("CallServiceSettings:TeamsAdHocCallingEnabled", SettingsCategories.Calls, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> TeamsAdHocCallingEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:TeamsAdHocCallingEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:TeamsAdHocCallingEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        /// <summary>
        /// The getter returns the stored entry's group id with the value, and the setter stores the
        /// wrapper's group id, so a caller can tell which group supplied the effective value.
        /// </summary>
        [GroupConfigurableRemoteSetting("CallServiceSettings:VideoClipsEnabled", SettingsCategories.Calls, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> VideoClipsEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:VideoClipsEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:VideoClipsEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        [GroupConfigurableRemoteSetting("CallServiceSettings:FlashlightEnabled", SettingsCategories.Calls, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> FlashlightEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:FlashlightEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:FlashlightEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        [RemoteSetting("CallServiceSettings:CallRecordingEnabled", SettingsCategories.Calls, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> CallRecordingEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:CallRecordingEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:CallRecordingEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Meetings

        /// <summary>
        /// DefaultMeetingGuestsAllowed matches the name of MeetingGuestsAllowed.Disabled, so a
        /// filled-in default parses back to Disabled.
        /// </summary>
        private const string DefaultMeetingGuestsAllowed = "Disabled";

        /// <summary>
        /// InviteOnly overrides GuestsAllowed in the MeetingGuestsAllowed getter, so changing it
        /// alters what that property reports without touching the GuestsAllowed entry.
        /// </summary>
        [RemoteSetting("MeetingSettings:InviteOnly", SettingsCategories.Permissions, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> MeetingInviteOnly
        {
            get
            {
                return GetBooleanValue("MeetingSettings:InviteOnly");
            }
            set
            {
                SetBooleanValue("MeetingSettings:InviteOnly", value?.EffectiveValue, value?.GroupId);
            }
        }

        [RemoteSetting("MeetingSettings:GuestsAllowed", SettingsCategories.Permissions, DefaultMeetingGuestsAllowed)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<Models.Meetings.MeetingGuestsAllowed> MeetingGuestsAllowed
        {
            // Resolution order: InviteOnly true forces Disabled. Otherwise a parsable
            // GuestsAllowed entry wins. Otherwise the boolean key
            // "MeetingSettings:CanAllowGuests", which has no property here, chooses AlwaysAllowed
            // when true and Disabled when false, missing or unparsable.
            get
            {
                // Support precedence of settings when invite only is specified
                if (MeetingInviteOnly?.EffectiveValue == true)
                {
                    // The override carries InviteOnly's group id because that entry decided the
                    // result, although the key reported is still GuestsAllowed.
                    return new EffectiveAppSetting<Models.Meetings.MeetingGuestsAllowed>()
                    {
                        Key = "MeetingSettings:GuestsAllowed",
                        EffectiveValue = Models.Meetings.MeetingGuestsAllowed.Disabled,
                        GroupId = MeetingInviteOnly?.GroupId ?? String.Empty,
                    };
                }

                // Get GuestsAllowed setting, or a default value based on CanAllowGuests if not set
                EffectiveAppSetting<Models.Meetings.MeetingGuestsAllowed> value = GetEnumValue<Models.Meetings.MeetingGuestsAllowed>("MeetingSettings:GuestsAllowed");
                // SetNotFoundSettingsToDefault adds GuestsAllowed with "Disabled" when it is
                // absent, so this fallback only applies before that call or when the stored text
                // fails to parse. Example: InviteOnly "False", no GuestsAllowed entry and
                // CanAllowGuests "true" give AlwaysAllowed with an empty group id.
                if (value == null)
                {
                    // CanAllowGuests has no attribute, so it is never filled with a default,
                    // included in GetCachableSettings or known to GetCustomSettingAttributes.
                    Models.Meetings.MeetingGuestsAllowed canAllowDefaultValue = (GetBooleanValue("MeetingSettings:CanAllowGuests")?.EffectiveValue ?? false)
                        ? Models.Meetings.MeetingGuestsAllowed.AlwaysAllowed
                        : Models.Meetings.MeetingGuestsAllowed.Disabled;

                    return new EffectiveAppSetting<Models.Meetings.MeetingGuestsAllowed>()
                    {
                        Key = "MeetingSettings:GuestsAllowed",
                        EffectiveValue = canAllowDefaultValue,
                        GroupId = String.Empty,
                    };
                }
                return value;
            }
            set
            {
                // Writing here does not clear InviteOnly, so reading back can still give Disabled
                // while InviteOnly is true.
                SetEnumValue("MeetingSettings:GuestsAllowed", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Permissions
        /// <summary>
        /// Directory search defaults to "True", but like every boolean setting it reads as null
        /// until an entry exists, because the default only enters the list through
        /// SetNotFoundSettingsToDefault.
        /// </summary>
        [RemoteSetting("Contacts:DirectorySearchEnabled", SettingsCategories.Permissions, DefaultTrue)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> DirectorySearchEnabled
        {
            get
            {
                return GetBooleanValue("Contacts:DirectorySearchEnabled");
            }
            set
            {
                SetBooleanValue("Contacts:DirectorySearchEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Transcription/CallNotes Features
        /// <summary>
        /// Captions, translation, custom captions, transcription, summarization and end-of-call
        /// notes are independent keys, and no getter here combines them, so a true summarization
        /// flag is reported even while transcription is off.
        /// </summary>
        [RemoteSetting("CallServiceSettings:ClosedCaptionsEnabled", SettingsCategories.Calls, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> ClosedCaptionsEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:ClosedCaptionsEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:ClosedCaptionsEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        private const string DefaultCCSpokenLanguage = "en-us";

        /// <summary>
        /// The "en-us" default and any stored value are returned as plain text; nothing here checks
        /// that they name a supported language.
        /// </summary>
        [GroupConfigurableRemoteSetting("CallServiceSettings:ClosedCaptionsSpokenLanguage", SettingsCategories.Calls, DefaultCCSpokenLanguage, FeatureFlags.CallTranscription)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<string> ClosedCaptionsSpokenLanguage
        {
            get
            {
                return GetStringValue("CallServiceSettings:ClosedCaptionsSpokenLanguage");
            }
            set
            {
                SetStringValue("CallServiceSettings:ClosedCaptionsSpokenLanguage", value?.EffectiveValue, value?.GroupId);
            }
        }

        /// <summary>
        /// Translation is read without reference to ClosedCaptionsEnabled, so translation can read
        /// true while captions read false.
        /// </summary>
        [RemoteSetting("CallServiceSettings:ClosedCaptionsTranslationEnabled", SettingsCategories.Calls, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> ClosedCaptionsTranslationEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:ClosedCaptionsTranslationEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:ClosedCaptionsTranslationEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        [RemoteSetting("CallServiceSettings:CustomClosedCaptionsEnabled", SettingsCategories.Calls, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> CustomClosedCaptionsEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:CustomClosedCaptionsEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:CustomClosedCaptionsEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        [RemoteSetting("CallServiceSettings:TranscriptionEnabled", SettingsCategories.Calls, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> TranscriptionEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:TranscriptionEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:TranscriptionEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        [RemoteSetting("CallServiceSettings:SummarizationEnabled", SettingsCategories.Calls, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> SummarizationEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:SummarizationEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:SummarizationEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        [RemoteSetting("CallServiceSettings:EndOfCallNotesEnabled", SettingsCategories.Calls, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> EndOfCallNotesEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:EndOfCallNotesEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:EndOfCallNotesEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Ida
        /// <summary>
        /// The selected document sources are kept as a JSON string and returned without parsing, so
        /// malformed JSON only surfaces where a caller deserializes it.
        /// </summary>
        [GroupConfigurableRemoteSetting("Ida:SelectedDocConfigs", SettingsCategories.Ida, DefaultEmptyString)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<string> IdaSelectedDocumentSourcesJson
        {
            get
            {
                return GetStringValue("Ida:SelectedDocConfigs");
            }
            set
            {
                SetStringValue("Ida:SelectedDocConfigs", value?.EffectiveValue, value?.GroupId);
            }
        }

        /// <summary>
        /// The five Ida source flags are separate keys, each defaulting to "False", and each is
        /// read without reference to the others or to IdaSelectedDocumentSourcesJson.
        /// </summary>
        [GroupConfigurableRemoteSetting("Ida:UseChat", SettingsCategories.Ida, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> IdaUseChatEnabled
        {
            get
            {
                return GetBooleanValue("Ida:UseChat");
            }
            set
            {
                SetBooleanValue("Ida:UseChat", value?.EffectiveValue, value?.GroupId);
            }
        }

        [GroupConfigurableRemoteSetting("Ida:UseCollection", SettingsCategories.Ida, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> IdaUseCollectionEnabled
        {
            get
            {
                return GetBooleanValue("Ida:UseCollection");
            }
            set
            {
                SetBooleanValue("Ida:UseCollection", value?.EffectiveValue, value?.GroupId);
            }
        }

        [GroupConfigurableRemoteSetting("Ida:UseImage", SettingsCategories.Ida, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> IdaUseImageEnabled
        {
            get
            {
                return GetBooleanValue("Ida:UseImage");
            }
            set
            {
                SetBooleanValue("Ida:UseImage", value?.EffectiveValue, value?.GroupId);
            }
        }

        [GroupConfigurableRemoteSetting("Ida:UseCall", SettingsCategories.Ida, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> IdaUseCallEnabled
        {
            get
            {
                return GetBooleanValue("Ida:UseCall");
            }
            set
            {
                SetBooleanValue("Ida:UseCall", value?.EffectiveValue, value?.GroupId);
            }
        }

        [GroupConfigurableRemoteSetting("Ida:UseDocument", SettingsCategories.Ida, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> IdaUseDocumentEnabled
        {
            get
            {
                return GetBooleanValue("Ida:UseDocument");
            }
            set
            {
                SetBooleanValue("Ida:UseDocument", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Homepage
        /// <summary>
        /// Homepage customization is likewise raw JSON text with an empty default, which reads back
        /// as an empty string rather than null once defaults are filled in.
        /// </summary>
        [GroupConfigurableRemoteSetting("UserInterface:HomepageCustomization", SettingsCategories.Homepage, DefaultEmptyString)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<string> HomepageCustomizationJson
        {
            get
            {
                return GetStringValue("UserInterface:HomepageCustomization");
            }
            set
            {
                SetStringValue("UserInterface:HomepageCustomization", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Reports
        /// <summary>
        /// The call summary flag carries FeatureFlags.CallTranscription, as AutoTagImages does,
        /// while the notes and images flags below have the constructor's empty feature flag.
        /// </summary>
        [RemoteSetting("Reports:IncludeCallSummary", SettingsCategories.Reports, DefaultFalse, false, FeatureFlags.CallTranscription)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> ReportsIncludeCallSummary
        {
            get
            {
                return GetBooleanValue("Reports:IncludeCallSummary");
            }
            set
            {
                SetBooleanValue("Reports:IncludeCallSummary", value?.EffectiveValue, value?.GroupId);
            }
        }

        [RemoteSetting("Reports:IncludeCallNotes", SettingsCategories.Reports, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> ReportsIncludeCallNotes
        {
            get
            {
                return GetBooleanValue("Reports:IncludeCallNotes");
            }
            set
            {
                SetBooleanValue("Reports:IncludeCallNotes", value?.EffectiveValue, value?.GroupId);
            }
        }

        [RemoteSetting("Reports:IncludeImages", SettingsCategories.Reports, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> ReportsIncludeImages
        {
            get
            {
                return GetBooleanValue("Reports:IncludeImages");
            }
            set
            {
                SetBooleanValue("Reports:IncludeImages", value?.EffectiveValue, value?.GroupId);
            }
        }

        #endregion

        #region App Environment

        [RemoteSetting("AppEnvironment:AllowEnvironmentSwitching", SettingsCategories.NonConfigurable, DefaultFalse)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> AllowEnvironmentSwitching
        {
            get
            {
                // The browser check runs on every read, so on browser WebAssembly the switch reads
                // false while the stored entry keeps its own text, and the key and group id stay
                // those of the entry; a missing or unparsable entry stays null.
                EffectiveAppSetting<bool> value = GetBooleanValue("AppEnvironment:AllowEnvironmentSwitching");
                if (value != null)
                    value.EffectiveValue = value.EffectiveValue && !OperatingSystem.IsBrowser();
                return value;
            }
            set
            {
                SetBooleanValue("AppEnvironment:AllowEnvironmentSwitching", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Custom Messages
        /// <summary>
        /// The only shown setting in the CustomMessages category, and it is not group-configurable,
        /// so asking GetGroupConfigurableSettingAttributesForCategory for that category gives an
        /// empty list.
        /// </summary>
        [RemoteSetting("UserInterface:CustomMessages", SettingsCategories.CustomMessages, DefaultEmptyString)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<string> CustomMessagesSettingsJson
        {
            get
            {
                return GetStringValue("UserInterface:CustomMessages");
            }
            set
            {
                SetStringValue("UserInterface:CustomMessages", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Custom Media Profile

        /// <summary>
        /// DefaultMediaProfile is plain text for a string setting and reads back unchanged; nothing
        /// here checks that the selected name appears in CustomMediaProfilesSettingsJson.
        /// </summary>
        const string DefaultMediaProfile = "Auto";

        [GroupConfigurableRemoteSetting("CallServiceSettings:SelectedMediaProfileName", SettingsCategories.Calls, DefaultMediaProfile)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<string> SelectedMediaProfileName
        {
            get
            {
                return GetStringValue("CallServiceSettings:SelectedMediaProfileName");
            }
            set
            {
                SetStringValue("CallServiceSettings:SelectedMediaProfileName", value?.EffectiveValue, value?.GroupId);
            }
        }

        /// <summary>
        /// Custom media profiles are raw JSON text built with RemoteSetting, and so report
        /// IsGroupConfigurable false, while the selected profile name above uses the
        /// group-configurable attribute.
        /// </summary>
        [RemoteSetting("CallServiceSettings:CustomMediaProfiles", SettingsCategories.Calls, DefaultEmptyString)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<string> CustomMediaProfilesSettingsJson
        {
            get
            {
                return GetStringValue("CallServiceSettings:CustomMediaProfiles");
            }
            set
            {
                SetStringValue("CallServiceSettings:CustomMediaProfiles", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        #region Remote Participant Controls

        /// <summary>
        /// The four remote participant control flags default to "True", unlike most call flags
        /// here. Each has its own key, independent of the matching local setting such as
        /// FlashlightEnabled or CallRecordingEnabled.
        /// </summary>
        [GroupConfigurableRemoteSetting("CallServiceSettings:RemoteParticipantMicrophoneControlEnabled", SettingsCategories.Calls, DefaultTrue)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> RemoteParticipantMicrophoneControlEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:RemoteParticipantMicrophoneControlEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:RemoteParticipantMicrophoneControlEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        [GroupConfigurableRemoteSetting("CallServiceSettings:RemoteParticipantCameraControlEnabled", SettingsCategories.Calls, DefaultTrue)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> RemoteParticipantCameraControlEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:RemoteParticipantCameraControlEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:RemoteParticipantCameraControlEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        [GroupConfigurableRemoteSetting("CallServiceSettings:RemoteParticipantRecordingControlEnabled", SettingsCategories.Calls, DefaultTrue)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> RemoteParticipantRecordingControlEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:RemoteParticipantRecordingControlEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:RemoteParticipantRecordingControlEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }

        [GroupConfigurableRemoteSetting("CallServiceSettings:RemoteParticipantFlashlightControlEnabled", SettingsCategories.Calls, DefaultTrue)]
        [System.Text.Json.Serialization.JsonIgnore]
        public EffectiveAppSetting<bool> RemoteParticipantFlashlightControlEnabled
        {
            get
            {
                return GetBooleanValue("CallServiceSettings:RemoteParticipantFlashlightControlEnabled");
            }
            set
            {
                SetBooleanValue("CallServiceSettings:RemoteParticipantFlashlightControlEnabled", value?.EffectiveValue, value?.GroupId);
            }
        }
        #endregion

        /// <summary>
        /// Returns a new list of updated entries that would change this one: those with a non-empty
        /// key whose text differs from the current first entry's text, including keys not present
        /// here. Text is compared with case-sensitive string inequality, so "True" against "true"
        /// counts as a change. A change of group id alone is not detected, and keys present here
        /// but absent from updatedSettings are not reported. A null updatedSettings throws
        /// NullReferenceException.
        /// </summary>
        public RemoteAppSettings Delta(RemoteAppSettings updatedSettings)
        {
            RemoteAppSettings delta = new();

            updatedSettings.ForEach(kvp =>
            {
                // A key missing here and an updated entry with null text both give null, so such
                // an entry is not added. Duplicate keys in updatedSettings are each checked
                // against this list and can all be added, each copied into a new BaseAppSetting.
                if (!String.IsNullOrEmpty(kvp?.Key) && GetStringValue(kvp.Key)?.EffectiveValue != kvp.Value)
                    delta.Add(new BaseAppSetting() { Key = kvp.Key, Value = kvp.Value, GroupId = kvp.GroupId });
            });

            return delta;
        }

        /// <summary>
        /// Builds one entry for every property whose RemoteSettingAttribute has Cachable set,
        /// taking the current first entry's text and group id. A cachable key with no entry is
        /// still included, with null text and an empty group id.
        /// </summary>
        public RemoteAppSettings GetCachableSettings()
        {
            RemoteAppSettings ret = new();

            // Reflection runs on typeof(RemoteAppSettings), not the runtime type, so properties
            // added by a derived class are not seen; GetProperties also promises no order, so the
            // result order should not be relied on.
            foreach (System.Reflection.PropertyInfo property in typeof(RemoteAppSettings).GetProperties())
            {
                RemoteSettingAttribute? attribute = property.GetCustomAttribute<RemoteSettingAttribute>();

                // The list's own public properties, such as Count and Capacity, carry no attribute
                // and are skipped; GetCustomAttribute<RemoteSettingAttribute> would also return an
                // attribute of a type derived from RemoteSettingAttribute.
                if (attribute?.Cachable ?? false)
                {
                    EffectiveAppSetting<string>? settingValue = GetStringValue(attribute.Key);
                    ret.Add(new BaseAppSetting() { Key = attribute.Key, Value = settingValue?.EffectiveValue, GroupId = settingValue?.GroupId ?? String.Empty });
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds an entry with the attribute's default text for each attributed key that has no
        /// entry yet, and leaves existing entries untouched, even those with null text. A second
        /// call adds nothing. Typed getters only see defaults after this runs; before then, a
        /// missing boolean reads as null.
        /// </summary>
        public void SetNotFoundSettingsToDefault()
        {
            System.Reflection.PropertyInfo[] properties = typeof(RemoteAppSettings).GetProperties();

            foreach (System.Reflection.PropertyInfo prop in properties)
            {
                RemoteSettingAttribute? attribute = prop.GetCustomAttribute<RemoteSettingAttribute>();
                if (attribute != null)
                {
                    string settingKey = attribute.Key;
                    BaseAppSetting? foundSetting = Find(setting => setting?.Key == settingKey);
                    if (foundSetting == null)
                    {
                        // Only Key and Value are set on the new entry; no group id is assigned
                        // here.
                        Add(new BaseAppSetting()
                        {
                            Key = settingKey,
                            Value = attribute.DefaultValue
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns the attributes, not the properties, whose category equals the given one and
        /// whose IsGroupConfigurable is true. It is static and reads no stored values, so the
        /// result depends only on the declared tags.
        /// </summary>
        public static List<RemoteSettingAttribute> GetGroupConfigurableSettingAttributesForCategory(SettingsCategories category)
        {
            List<RemoteSettingAttribute> result = new();

            System.Reflection.PropertyInfo[] properties = typeof(RemoteAppSettings).GetProperties();

            foreach (System.Reflection.PropertyInfo prop in properties)
            {
                RemoteSettingAttribute? attribute = prop.GetCustomAttribute<RemoteSettingAttribute>();
                if (attribute != null && attribute.Category == category && attribute.IsGroupConfigurable)
                {
                    result.Add(attribute);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the first property whose attribute key equals key exactly and returns its
        /// metadata; an unknown key, such as "MeetingSettings:CanAllowGuests", returns Unknown, an
        /// empty string and false. Example: "KnowledgeCollectionServiceSettings:AutoTagImages"
        /// gives Collections, FeatureFlags.CallTranscription and false.
        /// </summary>
        public static (SettingsCategories Category, string FeatureFlag, bool IsGroupConfigurable) GetCustomSettingAttributes(string key)
        {
            SettingsCategories category = SettingsCategories.Unknown;
            string featureFlag = String.Empty;
            bool isGroupConfigurable = false;

            // The attribute is fetched again from the found property, and when Array.Find finds no
            // property the whole expression becomes null.
            RemoteSettingAttribute? attribute = Array.Find(typeof(RemoteAppSettings).GetProperties(), prop => prop.GetCustomAttribute<RemoteSettingAttribute>()?.Key == key)?.GetCustomAttribute<RemoteSettingAttribute>();

            if (attribute is not null)
            {
                category = attribute.Category;
                featureFlag = attribute.FeatureFlag;
                isGroupConfigurable = attribute.IsGroupConfigurable;
            }

            return (category, featureFlag, isGroupConfigurable);
        }
    }
}
