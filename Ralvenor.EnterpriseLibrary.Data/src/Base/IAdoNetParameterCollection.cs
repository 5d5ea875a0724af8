using System.Collections;

namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    /// <summary>
    /// The parameters of a stored procedure or SQL text, handed to the querier and the updater.
    /// </summary>
    public interface IAdoNetParameterCollection : ICollection
    {
    }
}
