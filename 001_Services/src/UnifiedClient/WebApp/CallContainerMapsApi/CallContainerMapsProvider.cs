/*
 * Wraps a CallContainerMapsClient built on the named HttpClient "CALL_CONTAINER_MAPS_API" and
 * turns its failures into return values, so callers see nulls, empty lists or an error flag
 * instead of exceptions. API errors are logged at error level; a TaskCanceledException from
 * cancellation or an HttpClient timeout is logged at debug level. The one failure passed back to
 * callers is a 409 on add, rethrown as CallContainerMapAlreadyExistsException with the call ID.
 * The provider holds no state beyond the client and logger, so its methods can be called in any
 * order.
 */
using Selrodex.UnifiedClient.Utility;

using Microsoft.Extensions.Logging;

using System.Threading.Tasks;
using System.Runtime.Serialization;

namespace Selrodex.UnifiedClient.Services
{
   public class CallContainerMapsProvider : ICallContainerMapsProvider
   {
      private readonly CallContainerMapsClient _callContainerMapsClient;
      private readonly ILogger<CallContainerMapsProvider> _logger;

      public CallContainerMapsProvider(IHttpClientFactory httpClientFactory, ILogger<CallContainerMapsProvider> logger)
      {
         _logger = logger;
         _callContainerMapsClient = new CallContainerMapsClient(httpClientFactory.CreateClient("CALL_CONTAINER_MAPS_API"));
      }

      /// <summary>
      /// Returns one of three outcomes: (map, false) on success, (null, false) when the API answers
      /// 404, and (null, true) on any other API status or on cancellation. Callers can therefore
      /// tell "no map for this call" apart from "could not reach the API".
      /// </summary>
      public async Task<(CallContainerMap? map, bool errorAccessingApi)> GetCallContainerMapAsync(string callId, CancellationToken cancellationToken)
      {
         CallContainerMap? callContainerMap = null;
         bool errorAccessingApi = false;

         try
         {
            callContainerMap = (await _callContainerMapsClient.CallContainerMapsGetAsync(callId, cancellationToken)).CallContainerMap;
         }
         catch (CallContainerMapsApiException ex)
         {
            // A 404 counts as an ordinary miss, so nothing is logged and the error flag stays
            // false.
            if (ex.StatusCode != 404)
            {
               _logger.LogError("CallContainerMapsProvider::GetCallContainerMapAsync CallContainerMapsApiException: " + ex.Message);
               errorAccessingApi = true;
            }
         }
         catch (TaskCanceledException ex)
         {
            _logger.LogDebug("CallContainerMapsProvider::GetCallContainerMapAsync exception: " + ex.Message);
            errorAccessingApi = true;
         }

         return (callContainerMap, errorAccessingApi);
      }

      /// <summary>
      /// Takes no cancellation token and catches only API exceptions. On failure it returns the
      /// empty list created first, so a failed call looks the same as having no maps.
      /// </summary>
      public async Task<List<CallContainerMap>> GetAllCallContainerMapsAsync()
      {
         List<CallContainerMap> callContainerMaps = new List<CallContainerMap>();

         try
         {
            var callContainerMapsResponse = await _callContainerMapsClient.CallContainerMapsGetAsync();
            callContainerMaps = (List<CallContainerMap>)callContainerMapsResponse.CallContainerMaps;
         }
         catch (CallContainerMapsApiException ex)
         {
            _logger.LogError("CallContainerMapsProvider::GetAllCallContainerMapsAsync exception: " + ex.Message);
         }

         return callContainerMaps;
      }

      /// <summary>
      /// Returns null when the API fails with a status other than 409, or when the call is
      /// cancelled.
      /// </summary>
      public async Task<CallContainerMap?> AddCallContainerMapAsync(CallContainerMap callContainerMap, CancellationToken cancellationToken)
      {
         CallContainerMap? addedContainer = null;

         try
         {
            addedContainer = (await _callContainerMapsClient.CallContainerMapsPostAsync(callContainerMap, cancellationToken)).CallContainerMap;
         }
         catch (CallContainerMapsApiException ex)
         {
            // A 409 conflict means a map already exists for this call ID. It is rethrown as a
            // typed exception rather than logged, so the caller must handle it.
            if (ex.StatusCode == 409)
            {
               throw new CallContainerMapAlreadyExistsException(callContainerMap.CallId);
            }

            _logger.LogError("CallContainerMapsProvider::AddCallContainerMapAsync exception: " + ex.Message);
         }
         catch (TaskCanceledException ex)
         {
            _logger.LogDebug("CallContainerMapsProvider::AddCallContainerMapAsync exception: " + ex.Message);
         }

         return addedContainer;
      }

      /// <summary>
      /// Every API failure or cancellation results in null, so a null return does not say why the
      /// update failed.
      /// </summary>
      public async Task<CallContainerMap?> UpdateCallContainerMapAsync(CallContainerMap callContainerMap, CancellationToken cancellationToken)
      {
         CallContainerMap? updatedContainer = null;
         try 
         { 
            updatedContainer = (await _callContainerMapsClient.CallContainerMapsPutAsync(callContainerMap, cancellationToken)).CallContainerMap;
         }
         catch (CallContainerMapsApiException ex) 
         {
            _logger.LogError("CallContainerMapsProvider::UpdateCallContainerMapAsync exception: " + ex.Message);
         }
         catch (TaskCanceledException ex)
         {
            _logger.LogDebug("CallContainerMapsProvider::UpdateCallContainerMapAsync exception: " + ex.Message);
         }
         return updatedContainer;
      }

      /// <summary>
      /// Failures are logged and swallowed, and the method gives no result, so callers cannot
      /// detect a failed delete.
      /// </summary>
      public async Task DeleteCallContainerMapAsync(string callId)
      {
         try
         {
            await _callContainerMapsClient.CallContainerMapsDeleteAsync(callId);
         }
         catch (CallContainerMapsApiException ex)
         {
            _logger.LogError("CallContainerMapsProvider::DeleteCallContainerMapAsync exception: " + ex.Message);
         }
      }
   }

   /// <summary>
   /// Carries the conflicting call ID in its message. The serialization constructor is marked
   /// obsolete under SYSLIB0051 to match .NET 8 deprecating formatter-based exception
   /// serialization.
   /// </summary>
   [Serializable]
   public class CallContainerMapAlreadyExistsException : Exception
   {
      public CallContainerMapAlreadyExistsException() { }

      public CallContainerMapAlreadyExistsException(string callId) : base($"CallContainerMap with Call ID: {callId} already exists.") { }

      [Obsolete("Not supported in .NET 8", DiagnosticId = "SYSLIB0051")]
      protected CallContainerMapAlreadyExistsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
   }
}
