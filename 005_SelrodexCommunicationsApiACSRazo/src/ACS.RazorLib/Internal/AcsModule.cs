/*
 * Thin C# front for a JS module. Each method forwards to a named JS export through the base
 * class's InvokeAsync or InvokeVoidAsync and returns the result, often as an IJSObjectReference
 * handle that other classes keep and dispose. It also holds a DotNetObjectReference to itself so
 * JS can call OnAcsSdkLog, which writes SDK log text into an ILogger. The property helpers let C#
 * read values off JS objects without a separate JS function for each field.
 */
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    internal class AcsModule : JSModule
    {
        private readonly ILogger _acsSdkLogger;
        private readonly DotNetObjectReference<AcsModule> _thisDotNetRef;

        public AcsModule(IJSRuntime jsRuntime, string modulePath) : base(jsRuntime, modulePath) 
        {
            // The category is the namespace plus ".AcsSdk", giving
            // "Selrodex.CommunicationsApi.ACS.RazorLib.Internal.AcsSdk".
            _acsSdkLogger = Static.Logging.LoggerFactory.CreateLogger(typeof(AcsModule).Namespace + ".AcsSdk");
            // Created once in the constructor and passed to JS on each logging call as the target
            // for OnAcsSdkLog.
            _thisDotNetRef = DotNetObjectReference.Create(this);
        }

        public async Task EnableLoggingAsync(AcsSdkLogLevel logLevel, bool logToConsole, bool logToILogger)
        {
            // The level is sent as the enum member name in lower case. When logToILogger is false,
            // both callback arguments are null, so JS gets no target to call back.
            await InvokeVoidAsync("enableLogging",
                logLevel.ToString().ToLower(),
                logToConsole,
                logToILogger ? _thisDotNetRef : null,
                logToILogger ? nameof(OnAcsSdkLog) : null);
        }

        /// <summary>
        /// The name must equal the string sent at 348 (nameof), or JS cannot find this method.
        /// Every message is logged at Information, whatever its level in the SDK.
        /// </summary>
        [JSInvokable("OnAcsSdkLog")]
        public void OnAcsSdkLog(string message)
        {
            _acsSdkLogger.LogInformation("{message}", message);
        }

        public async Task LogObjectToConsoleAsync(object obj)
        {
            await InvokeVoidAsync("logObjectToConsole", obj);
        }

        public async Task<string> GetAcsToken(string userId, string connectionString)
        {
            return await InvokeAsync<string>("getAcsToken", userId, connectionString);
        }

        public async Task<IJSObjectReference> CreateTokenCredentialAsync(string userToken)
        {
            return await InvokeAsync<IJSObjectReference>("createTokenCredential", userToken);
        }

        public async Task<IJSObjectReference> CreateLocalVideoStreamAsync(IJSObjectReference source)
        {
            return await InvokeAsync<IJSObjectReference>("createLocalVideoStream", source);
        }

        /// <summary>
        /// Unlike the other wrappers, this one logs a JSException and returns null instead of
        /// throwing, so callers must handle a null stream.
        /// </summary>
        public async Task<IJSObjectReference> GetMediaStreamAsync(IJSObjectReference stream)
        {
            IJSObjectReference jsMediaStream = null;
            try
            {
                jsMediaStream = await InvokeAsync<IJSObjectReference>("getMediaStream", stream);
            }
            catch (JSException ex)
            {
                _acsSdkLogger.LogError(ex, "Exception in GetMediaStreamAsync");
            }
            return jsMediaStream;
        }

        public async Task<string> GetCommunicationIdentifierId(IJSObjectReference identifier)
        {
            return await InvokeAsync<string>("getCommunicationIdentifierId", identifier);
        }

        public async Task RemoveChildrenFromElementAsync(ElementReference element)
        {
            await InvokeVoidAsync("removeChildrenFromElement", element);
        }

        public async Task<bool> IsPropertyNullAsync(IJSObjectReference obj, string propertyName)
        {
            return await InvokeAsync<bool>("isPropertyNull", obj, propertyName);
        }

        public async Task<T> GetPropertyAsync<T>(IJSObjectReference obj, string propertyName)
        {
            return await InvokeAsync<T>("getProperty", obj, propertyName);
        }

        public async Task<T> GetNestedPropertyAsync<T>(IJSObjectReference obj, params string[] nestedPropertyArray)
        {
            // The params array goes to JS as one array argument: ("a", "b") arrives as ["a", "b"].
            return await InvokeAsync<T>("getNestedProperty", obj, nestedPropertyArray);
        }

        public async Task<IJSObjectReference[]> GetArrayPropertyAsync(IJSObjectReference obj, string arrayPropertyName)
        {
            return await InvokeAsync<IJSObjectReference[]>("getArrayOfJSObjectsProperty", obj, arrayPropertyName);
        }

        /// <summary>
        /// The returned handle is the JS callback wrapper; it must be kept and passed to
        /// RemoveCallbackAsync to unregister the same callback.
        /// </summary>
        public async Task<IJSObjectReference> AddCallbackAsync<TValue>(IJSObjectReference obj, string eventName, DotNetObjectReference<TValue> dotNetObjRef, string dotNetMethodName, bool disposeEventArgs = true) where TValue : class
        {
            return await InvokeAsync<IJSObjectReference>("addCallback", obj, eventName, dotNetObjRef, dotNetMethodName, disposeEventArgs);
        }

        public async Task RemoveCallbackAsync(IJSObjectReference obj, string eventName, IJSObjectReference callbackWrapper)
        {
            await InvokeVoidAsync("removeCallback", obj, eventName, callbackWrapper);
        }
    }
}
