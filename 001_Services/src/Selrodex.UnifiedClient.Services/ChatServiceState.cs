namespace Selrodex.UnifiedClient.Services;

public enum ChatServiceState
{
    NotInitialized,
    Initializing,
    Idle,
    /// <summary>The names the view models give the idle state: started, ready for use, no chat operation running.</summary>
    Initialized = Idle,
    Ready = Idle,
    Active = Idle,
    NotInChat = Idle,
    RetrievingChatHistory,
    DeletingChat,
    ShuttingDown,
    Error,
}
