namespace Zero.Query{
    /// <summary>
    /// Values are stored as 0 to 3, so reordering changes their meaning.
    /// </summary>
    public enum DataFilterRelation{
        //与
        And=0,
        //部分是或
        OutOr=1,
        //内部的Filter是或
        InnerOr=2,
        //完全是或
        Or=3
    }
}
