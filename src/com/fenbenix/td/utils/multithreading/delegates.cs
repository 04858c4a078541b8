/*
 * Generic callback taking a single sender of type T and returning nothing.
 */
namespace com.fenbenix.td.utils.multithreading
{
    public delegate void OnThreadDelegate<T>(T sender);
}
