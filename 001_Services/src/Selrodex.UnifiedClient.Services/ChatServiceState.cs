namespace Selrodex.UnifiedClient.Services;

public enum ChatServiceState
{
    NotInitialized,
    Initializing,
    Initialized,
    Idle,
    Ready,
    Active,
    NotInChat,
    RetrievingChatHistory,
    DeletingChat,
    ShuttingDown,
    Error,
}
