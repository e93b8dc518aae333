/*
 * Contract for objects that carry a settable 64-bit total count.
 */
namespace Zero.Query{
    public interface IHasTotalCount{
        long TotalCount { get; set; } 
    }


}
