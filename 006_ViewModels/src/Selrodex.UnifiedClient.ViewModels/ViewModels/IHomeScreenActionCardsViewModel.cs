namespace Selrodex.UnifiedClient.ViewModels
{
    /// <summary>
    /// Shows Action Cards on the home screen. When the permission for the action card is given, it will be displayed on the home screen
    /// </summary>
    public interface IHomeScreenActionCardsViewModel : IViewModelBase
    {
        /// <summary>
        /// This Property shows whether any of the cards in this ViewModel are Visible. If any of the cards are Visible it will return True.
        /// </summary>
        bool HasAnyCards { get; }

        #region ActionCards

        /// <summary>
        /// Controlled by Permission: ClientVM.NewMeeting
        /// </summary>
        bool ShowNewMeetingActionCard { get; set; }

        /// <summary>
        /// Controlled by Permission: ClientVM.NewSnapshot AND ClientVM.NewVideo
        /// </summary>
        bool ShowCaptureImagesAndVideoActionCard { get; set; }

        /// <summary>
        /// Controlled by Permission: ClientVM.NewChat
        /// </summary>
        bool ShowStartChatActionCard { get; set; }

        #endregion
    }
}
