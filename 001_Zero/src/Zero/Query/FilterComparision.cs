/*
 * Six comparison operators a query filter can apply to values.
 */
namespace Zero.Query{
    
    public enum FilterComparision{
        Equal,
        GE,
        GT,
        LE,
        LT,
        NotEqual
    }
}
