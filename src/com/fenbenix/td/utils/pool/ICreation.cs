/*
 * Factory contract producing a T, either from an untyped argument or with no argument.
 */
namespace com.fenbenix.td.utils.pool
{
    public interface ICreation<T>
    {
        T Create(object arg);
        T Create();
    }
}
