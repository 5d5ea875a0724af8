/*
 * Get is 0, so an unset IdentityControl value means Get.
 */
namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    public enum IdentityControl
    {
        Get,
        DontGet
    }
}
