/*
 * Index kinds; None is 0, so unset values mean no type.
 */
namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    public enum SchemaIndexType
    {
        None = 0,
        BTree = 1,
        Hash = 2,
        Content = 3,
        Other = 4
    }
}
