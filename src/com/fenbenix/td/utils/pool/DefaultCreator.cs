/*
 * Adapts a Func<object, T> to ICreation<T>; the parameterless Create passes null, so the delegate
 * must accept a null argument.
 */
namespace com.fenbenix.td.utils.pool
{
    using System;

    public class DefaultCreator<T> : ICreation<T>
    {
        private Func<object, T> _creation;

        public DefaultCreator(Func<object, T> creation)
        {
            _creation = creation;
        }

        public T Create(object arg)
        {
            return _creation(arg);
        }

        public T Create()
        {
            return _creation(null);
        }
    }
}
