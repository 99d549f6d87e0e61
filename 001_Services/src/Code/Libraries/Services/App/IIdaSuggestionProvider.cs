using Selrodex.UnifiedClient.Services.Models.Ida;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IIdaSuggestionProvider
    {
        /// <summary>
        /// Gets suggestions from the Ida API
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="chatHistory"></param>
        /// <param name="requestSettings"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IdaAskResult> GetSuggestionAsync(
            string userName,
            IList<IdaChatMessageDto> chatHistory,
            IdaRequestSettings requestSettings,
            CancellationToken cancellationToken);
    }
}
