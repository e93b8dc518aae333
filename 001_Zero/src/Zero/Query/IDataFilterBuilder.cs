namespace Zero.Query
{
    internal interface IDataFilterBuilder
    {
        DataFilterSQL Build(ZeroDataFilter df);
    }
}
