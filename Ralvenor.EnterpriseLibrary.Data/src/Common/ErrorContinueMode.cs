/*
 * ForwardError is 0, so an unset ContinueMode asks for rethrow.
 */
namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    public enum ErrorContinueMode
    {
        ForwardError,
        IgnoreError,
        Retry
    }
}
