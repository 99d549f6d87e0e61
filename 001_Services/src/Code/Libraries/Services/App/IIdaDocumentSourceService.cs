/*
 * Declares a service that keeps lists of IdaDocumentSource records, lets callers create, read,
 * update, delete and index them through async calls, and returns document URLs. It raises
 * notifications typed by IdaDocumentSourceServiceNotificationCode through IServiceBase.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Notification;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IIdaDocumentSourceService : IServiceBase<IdaDocumentSourceServiceNotificationCode>
    {

        /// <summary>
        /// These are interface constants, so implementations and callers share the same path prefix
        /// and query parameter name.
        /// </summary>
        public const string IDA_DOC_LAUNCH_PATH_PREFIX = "ida/docLauncher";
        public const string IDA_DOC_LAUNCH_QUERY_PARAM = "url";



        List<IdaDocumentSource> Sources { get; }


        List<IdaDocumentSource> EffectiveSources { get; }

        Task<IdaDocumentSource> UpdateSourceAsync(IdaDocumentSource source);

        Task<IdaDocumentSource> CreateSourceAsync(IdaDocumentSource source);

        Task<bool> DeleteSourceAsync(string sourceId);

        Task<IdaDocumentSource> GetSourceAsync(string sourceId);

        void SetLocalSource(IdaDocumentSource source);

        Task<bool> IndexSourceAsync(IdaDocumentSource source);

        Task<string> GetDocumentUrlAsync(string baseUrl);
    }
}
