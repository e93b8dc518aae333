/*
 * Exposes a wrapped context object; TDbContext is covariant (out).
 */
namespace Zero.Data{
    public interface IZeroDbContext<out TDbContext>{
        TDbContext DbContext { get; }
    }
}
