namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    /// <summary>
    /// Marks a type that creates the parameter collections of its provider.
    /// </summary>
    public interface IAdoNetParameterCreator
    {
    }
}
