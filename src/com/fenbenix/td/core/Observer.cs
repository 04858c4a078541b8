using System.Collections.Generic;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Keeps listeners ordered by ascending priority; lower values are called first.
	/// </summary>
	public class Observer
	{
		private LinkedList<IListener> _listeners;
		public IEnumerable<IListener> Listeners { get { return _listeners; } }

		public bool IsReadyToListen { get; set; }

		public Observer()
		{
			_listeners = new LinkedList<IListener>();
			IsReadyToListen = true;
		}

		public void AddListener(IListener listener)
		{
			if (_listeners.Count == 0)
			{
				_listeners.AddLast(listener);
			}
			else
			{
				LinkedListNode<IListener> curNode = _listeners.First;
				// Поиск места, на которое нужно встать в очереди
				do
				{
					// Strict comparison puts a new listener after existing ones of equal priority,
					// so equal priorities run in the order they were added.
					if (curNode.Value.priority > listener.priority)
						break;
					curNode = curNode.Next;
				}
				while(curNode != null);
				// Если таковое нашлось - добавляем. Если нет - в конец очереди
				if (curNode != null)
				{
					_listeners.AddBefore(curNode, listener);
				}
				else
				{
					_listeners.AddLast(listener);
				}
			}
		}

		/// <summary>
		/// Only the first listener wrapping the handler is removed; duplicates stay in the list.
		/// </summary>
		public void RemoveListener(object handler)
		{
			if (_listeners.Count == 0)
				return;
			LinkedListNode<IListener> curNode = _listeners.First;
			//Поиск объекта в очереди
			do
			{
				if (curNode.Value.listenerObject == handler)
					break;
				curNode = curNode.Next;
			}
			while(curNode != null);
			//удаление из очереди, если объект нашелся
			if (curNode != null)
				_listeners.Remove(curNode);
		}

		//Выдает листнер для данного объекта
		public IListener GetListener(object handler)
		{
			foreach (IListener listener in _listeners)
			{
				if (listener.listenerObject == handler)
				{
					return listener;
				}
			}

			return null;
		}

		/// <summary>
		/// Stops at the first listener that returns false and reports false; with no listeners, or
		/// while not ready, it returns true.
		/// </summary>
		public bool InvokeOnListeners(string MethodName, params object[] arguments)
		{
			bool result = true;

			if (!IsReadyToListen)
				return result;

			foreach (IListener listener in _listeners)
			{	
				// Вызываем метод обработчика из пришедшей строки
			    result = listener.OnPropogateEvent(MethodName, arguments);
				if (!result)
			    { 
					break;
				}
			}

			return result;
		}
	}
}
