namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum CancellationErrorCode
{
    //
    // Summary:
    //     No error occurred.
    NoError = 0,

    //
    // Summary:
    //     Authentication error has occurred. User might not have permission to perform the
    //     operation, or API key is invalid.
    AuthenticationFailure = 1,

    //
    // Summary:
    //     BadRequest error has occurred. Provided argument may be invalid.
    BadRequestParameters = 2,

    //
    // Summary:
    //     Error indicating the request is throttled due to too many requests.
    TooManyRequests = 3,

    //
    // Summary:
    //     Connection error has occurred. Indicates a network communication issue.
    ConnectionFailure = 4,

    //
    // Summary:
    //     Indicates a service timeout. Having trouble connecting to the service.
    ServiceTimeout = 5,

    //
    // Summary:
    //     Error indicating that something unexpected happened inside the translator.
    ServiceError = 6,

    //
    // Summary:
    //     Runtime error has occurred. Indicates an unexpected runtime failure.
    RuntimeError = 7,

    //
    // Summary:
    //     Indicates the service denied the request due to insufficient/expired authorization.
    Forbidden = 8
}
