namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    /// <summary>
    /// How ApplyNullBehaviourToValue turns empty values into database nulls or back.
    /// </summary>
    public enum NullBehaviour
    {
        NoConversion,
        ConvertNullToDBNull,
        ConvertEmptyStringToDBNull,
        ConvertNullToEmptyString,
        ConvertEmptyGuidToDBNull,
        ConvertZeroIntToDBNull
    }
}
