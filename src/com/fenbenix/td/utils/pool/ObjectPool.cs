using System;
using System.Linq;
using System.Collections.Generic;

namespace com.fenbenix.td.utils.pool
{

    //Cодержит пул объектов, автоматически создает новые, если пул кончается, 
    //переносит в занятый список при запросе объекта и освобождает занятый объект
    //Информация об объекте может сброситься в результате получения объекта из пула
    public class ObjectPool<T> where T: class
    {
        /// <summary>
        /// Optional. Without a creator the pool can only hand out objects it was given, and returns
        /// null once those run out.
        /// </summary>
        private ICreation<T> _creator;

        /// <summary>
        /// Занятые объекты в пуле 
        /// </summary>
        private LinkedList<T> _busyObjects;

        /// <summary>
        /// Свободные объекты в пуле 
        /// </summary>
        private LinkedList<T> _freeObjects;

        #region Constructors

        /// <summary>
        /// Объект-фабрика, который создает объекты пула 
        /// </summary>
        /// <param name="creator">Метод, создающий объект</param>
        public ObjectPool(ICreation<T> creator, IEnumerable<T> initSource)
        {
            _creator = creator;
            _freeObjects = new LinkedList<T>();
            // A null source and null items are skipped. Duplicates in the source are kept as
            // separate entries.
            if (initSource != null)
            {
                foreach (T obj in initSource)
                {
                    if (obj != null)
                    {
                        _freeObjects.AddLast(obj);
                    }
                }
            }
            _busyObjects = new LinkedList<T>();
        }

        public ObjectPool(ICreation<T> creator) : this(creator, null)
        {
        }

        public ObjectPool() : this(null, null)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Ignores null and objects that are busy. It does not check the free list, so adding the
        /// same object twice lists it twice.
        /// </summary>
        public virtual void AddFree(T obj)
        {
            if (obj != null && !_busyObjects.Contains(obj))
                _freeObjects.AddLast(obj);
        }

        /// <summary>
        /// Skips objects that are already free, but not objects that are busy.
        /// </summary>
        public virtual void AddSource(IEnumerable<T> initSource)
        {
            if (initSource != null)
            {
                foreach (T obj in initSource)
                {
                    if (obj != null && !_freeObjects.Contains(obj))
                    {
                        _freeObjects.AddLast(obj);
                    }
                }
            }
        }

        public T GetFreeObject()
        {
            return GetFreeObject(null);
        }

        /// <summary>
        /// Takes the oldest free object; if none is free, creates one. Create() is called without
        /// an argument when creationArg is null. Returns null when nothing is free and there is no
        /// creator, or the creator returns null; such a null is never tracked.
        /// </summary>
        public T GetFreeObject(object creationArg)
        {
            T newObject;
            if (_freeObjects.Count > 0) //Если есть свободные объекты, то используем их
            {
                var node = _freeObjects.First;
                _freeObjects.RemoveFirst();
                // Moves the existing node, so no new list node is allocated.
                _busyObjects.AddLast(node);
                newObject = node.Value;
                // Called for both reused and newly created objects before they are returned.
                OnReturnFreeObject(newObject);
            }
            else //Если свободных объектов нет, то создаем новый объект
            {
                if (_creator != null)
                {
                    newObject = creationArg == null ? _creator.Create() : _creator.Create(creationArg);

                    if (newObject != null)
                    {
                        _busyObjects.AddLast(newObject);
                        OnReturnFreeObject(newObject);
                    }
                }
                else
                {
                    newObject = null;
                }
            }
            return newObject;
        }

        /// <summary>
        /// Takes the first free object, in list order, that matches. If none matches, a new one is
        /// created even though free objects exist, so the pool grows. Here Create always gets
        /// creationArg, even when it is null. predicate must not be null while free objects exist.
        /// </summary>
        public T GetFreeObject(Predicate<T> predicate, object creationArg)
        {
            T newObject;
            if (_freeObjects.Count > 0) //Если есть свободные объекты, то используем их
            {
                //ищем объект, удовлетворяющий предикату
                var node = _freeObjects.First;
                do
                {
                    if (predicate(node.Value))
                        break;
                    node = node.Next;
                } while (node != null);
                //если нашли, использум
                if (node != null)
                {
                    newObject = node.Value;
                    _freeObjects.Remove(node);
                    _busyObjects.AddLast(node);
                    OnReturnFreeObject(newObject);
                }
                else //если не нашли, создаем новый, если есть фабрика
                {
                    if (_creator != null)
                    {
                        newObject = _creator.Create(creationArg);
                        if (newObject != null)
                        {
                            _busyObjects.AddLast(newObject);
                            OnReturnFreeObject(newObject);
                        }
                    }
                    else
                    {
                        newObject = null;
                    }
                }
            }
            else //Если свободных объектов нет, то создаем новый объект
            {
                if (_creator != null)
                {
                    newObject = _creator.Create(creationArg);
                    if (newObject != null)
                    {
                        _busyObjects.AddLast(newObject);
                        OnReturnFreeObject(newObject);
                    }
                }
                else
                {
                    newObject = null;
                }
            }
            return newObject;
        }

        /// <summary>
        /// Вызывается при получении свободного объекта. Используется для возможности
        /// изменения содержимого объекта пула в зависимости от того,
        /// автоматически созданный объект или объект, созданный в результате соответствия предикату
        /// </summary>
        protected virtual void OnReturnFreeObject(T obj)
        {
        }

        /// <summary>
        /// Only busy objects are released. Unknown or already-free objects return false and get no
        /// callback. Find is linear in the number of busy objects.
        /// </summary>
        public virtual bool ReleaseObject(T obj)
        {
            if (obj == null)
                return false;

            var node = _busyObjects.Find(obj);
            if (node != null)
            {
                _busyObjects.Remove(node);
                _freeObjects.AddLast(node);
                OnReleasedObject(obj);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Вызывается при освобождении объекта. Используется для очистки ненужных ссылок
        /// </summary>
        protected virtual void OnReleasedObject(T obj)
        {
        }

        #endregion


        #region Properties

        /// <summary>
        /// Получение занятых объектов
        /// </summary>
        public IEnumerable<T> BusyObjects
        {
            get { return _busyObjects; }
        }

        /// <summary>
        /// Получение свободных объектов
        /// </summary>
        public IEnumerable<T> FreeObjects
        {
            get { return _freeObjects; }
        }

        /// <summary>
        /// Busy objects first, then free ones, each in list order.
        /// </summary>
        public T [] AllObjects
        {
            get
            {
                T [] arr = new T[_busyObjects.Count + _freeObjects.Count];
                BusyObjects.ToArray().CopyTo(arr, 0);
                FreeObjects.ToArray().CopyTo(arr, _busyObjects.Count);
                return arr;
            }
        }

        /// <summary>
        /// Количество свободных объектов
        /// </summary>
        public int FreeCount
        {
            get { return _freeObjects.Count; }
        }

        /// <summary>
        /// Количество занятых объектов
        /// </summary>
        public int BusyCount
        {
            get { return _busyObjects.Count; }
        }

        /// <summary>
        /// Вместимость пула
        /// </summary>
        public int Size
        {
            get { return BusyCount + FreeCount; }
        }

        /// <summary>
        /// Количество объектов, удовлетворяющих предикату
        /// </summary>
        public int Count(Predicate<T> predicate)
        {
            // Counts over both lists. predicate must not be null if either list has items.
            int result = 0;

            if (_freeObjects.Count > 0)
            {
                var node = _freeObjects.First;
                do
                {
                    if (predicate(node.Value))
                        result++;
                    node = node.Next;
                } while (node != null);
            }

            if (_busyObjects.Count > 0)
            {
                var node = _busyObjects.First;
                do
                {
                    if (predicate(node.Value))
                        result++;
                    node = node.Next;
                } while (node != null);
            }

            return result;
        }


        #endregion

        public bool Remove(T obj)
        {
            if (_busyObjects.Count > 0 && _busyObjects.Remove(obj))
                return true;
            else
                return _freeObjects.Count > 0 && _freeObjects.Remove(obj);
        }

        /// <summary>
        /// Очищает списки занятых и свободных объектов
        /// </summary>
        public virtual void Clear()
        {
            // Drops references only: objects are neither deleted nor notified.
            _busyObjects.Clear();
            _freeObjects.Clear();
        }
    }

    ///не содержит информации о том, что он был уже использован, т.е. одним объектом может пользоваться несколько сторон.
    public class ReusableObjectPool<T> : ObjectPool<T> where T : class, IReusable
    {
        /// <summary>
        /// Cached once, so every handed-out object gets the same delegate instance.
        /// </summary>
        private EventHandler _onBecameUnusedDelegate;

        public ReusableObjectPool(ICreation<T> creator, IEnumerable<T> initSource) : base(creator, initSource)
        {
            _onBecameUnusedDelegate = OnBecameUnused;
        }

        public ReusableObjectPool(ICreation<T> creator) : base(creator)
        {
            _onBecameUnusedDelegate = OnBecameUnused;
        }

        public ReusableObjectPool()
        {
            _onBecameUnusedDelegate = OnBecameUnused;
        }

        #region Methods

        /// <summary>
        /// Attaching the handler here makes the object's own Release return it to this pool.
        /// </summary>
        protected override void OnReturnFreeObject(T obj)
        {//присоединяем делегат освобождения
            obj.BecameUnused = _onBecameUnusedDelegate;
        }

        protected override void OnReleasedObject(T obj)
        {
            if (obj != null)
            {
                obj.BecameUnused = null;
            }
        }

        /// <summary>
        /// sender must be the pooled object. Anything else becomes null, and the release returns
        /// false.
        /// </summary>
        private void OnBecameUnused(object sender, EventArgs e)
        {//Когда объект освобожден всеми заинтересованными сторонами, возвращаем его в пул
            ReleaseObject(sender as T);
        }

        /// <summary>
        /// Detaches the handler first, so a second Release on the same object no longer reaches the
        /// pool. Objects marked DeleteOnRelease are removed and destroyed instead of being returned
        /// to the free list.
        /// </summary>
        public override bool ReleaseObject(T obj)
        {
            if (obj == null)
            {
                return false;
            }
            obj.BecameUnused = null;
            if(obj.DeleteOnRelease)
            {
                Remove(obj);
                obj.Delete();
                return true;
            }
            if (base.ReleaseObject(obj))
                return true;
            
            return false;
        }

        /// <summary>
        /// Detaches busy objects first, so a later Release on them does not call back into the
        /// cleared pool.
        /// </summary>
        public override void Clear()
        {
            foreach (var obj in BusyObjects)
            {
                obj.BecameUnused = null;
            }
            base.Clear();
        }
        #endregion
    }
}
