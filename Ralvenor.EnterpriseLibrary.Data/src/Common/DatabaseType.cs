/*
 * Database kinds; Unknown is 0, so unset values mean Unknown.
 */
namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    public enum DatabaseType
    {
        Unknown,
        SqlServer,
        Access,
        Oracle,
        SqlServerCE
    }
}
