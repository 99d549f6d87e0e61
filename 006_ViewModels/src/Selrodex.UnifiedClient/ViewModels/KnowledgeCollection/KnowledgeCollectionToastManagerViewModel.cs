/*
 * Turns knowledge collection service notifications into app notifications. For each raised
 * notification it maps the service code and payload to view-model types, then passes the severity,
 * code, message and mapped item result to NotificationHelper.Raise. The subscription is made in
 * the constructor and removed in Dispose.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Notification;
using System;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public class KnowledgeCollectionToastManagerViewModel : ViewModelBase<KnowledgeCollectionNotificationCodeDM>, IKnowledgeCollectionToastManagerViewModel, IDisposable
    {
        //Track whether Dispose has been called.
        private bool disposed;

        private readonly IMapper _mapper;
        private readonly IKnowledgeCollectionService _knowledgeCollectionService;

        public KnowledgeCollectionToastManagerViewModel(
            IKnowledgeCollectionService knowledgeCollectionService,
            IMapper mapper
        )
        {
            _knowledgeCollectionService = knowledgeCollectionService;
            _mapper = mapper;
            _knowledgeCollectionService.NotificationRaised += KnowledgeCollectionService_NotificationRaised;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing, and the handler is detached only on
        /// the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                _knowledgeCollectionService.NotificationRaised -= KnowledgeCollectionService_NotificationRaised;
            }
            disposed = true;
        }

        private void KnowledgeCollectionService_NotificationRaised(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
        {
            KnowledgeCollectionNotificationCodeDM code = _mapper.Map<KnowledgeCollectionNotificationCode, KnowledgeCollectionNotificationCodeDM>(args.Code);
            // The item result starts as an empty object, so Raise still gets one when the payload
            // is null or of another type.
            KCItemResultDM itemResult = new KCItemResultDM();

            if (args.Payload is KCItemResult kcItemResult)
            {
                // A null mapping result is replaced with an empty item result.
                itemResult = _mapper.Map<KCItemResult, KCItemResultDM>(kcItemResult) ?? new KCItemResultDM();
            }
            else if (args.Payload is KnowledgeItemType itemType)
            {
                // A bare item type payload yields an item result that carries only the mapped
                // type.
                var itemTypeDM = _mapper.Map<KnowledgeItemTypeDM>(itemType);
                itemResult = new KCItemResultDM
                {
                    ItemType = itemTypeDM
                };
            }

            NotificationHelper.Raise(args.Severity, code, args.Message, itemResult);
        }
    }
}
