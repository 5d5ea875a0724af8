/*
 * Unknown is 0 and the default; ReferentialConstraint is -1; table kinds run 1 to 4.
 */
namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    public enum SchemaConstraintType
    {
        ReferentialConstraint = -1,
        Unknown = 0,
        TableConstraintUnique = 1,
        TableConstraintPrimaryKey = 2,
        TableConstraintForeignKey = 3,
        TableConstraintCheck = 4
    }
}
