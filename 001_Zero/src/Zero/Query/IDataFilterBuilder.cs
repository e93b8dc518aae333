/*
 * The contract each type builder implements for DataFilterExtension's type-keyed lookup.
 */
namespace Zero.Query
{
    /// <summary>
    /// Turns a filter into SQL; internal, so implementations live in this assembly.
    /// </summary>
    internal interface IDataFilterBuilder
    {
        DataFilterSQL Build(ZeroDataFilter df);
    }
}
