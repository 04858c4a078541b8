/*
 * Applies a DifferenceTreeNode to the dictionary's contents. Each child of the node names one
 * entry by key, and that entry is removed, created and filled, or updated in place through
 * Updater. A node whose action is Set first clears the dictionary, so its children replace
 * everything. Keys come from the supplied keyTaker when one is given, otherwise from the child
 * named by KeyPropertyName, converted by the Updater for TKey. New values come from the supplied
 * creator or from TValue's parameterless constructor.
 */
using System;
using System.Collections.Generic;

namespace com.fenbenix.objectmodel
{
    public class UpdatableDictionary<TKey, TValue> : ObservableDictionary<TKey, TValue>, IUpdatable
    {
        private Updater _keyUpdater = Updater.GetUpdater(typeof(TKey));

        private Func<DifferenceTreeNode, TKey> _keyTaker;
        
        private Func<TKey, TValue> _creator;

        public string KeyPropertyName { get; protected set; }

        public UpdatableDictionary()
        {
            // Default name of the key child; the keyTaker constructors chain here too.
            KeyPropertyName = "Id";
        }

        public UpdatableDictionary(string keyPropertyName)
        {
            KeyPropertyName = keyPropertyName;
        }

        public UpdatableDictionary(string keyPropertyName, Func<TKey, TValue> creator)
        {
            KeyPropertyName = keyPropertyName;
            _creator = creator;
        }

        public UpdatableDictionary(Func<DifferenceTreeNode, TKey> keyTaker) : this()
        {
            _keyTaker = keyTaker;
        }

        public UpdatableDictionary(Func<TKey, TValue> creator, Func<DifferenceTreeNode, TKey> keyTaker) : this()
        {
            _keyTaker = keyTaker;
            _creator = creator;
        }

        protected virtual TValue CreateItem(TKey key)
        {
            if (_creator != null)
                return _creator(key);
            // Throws when TValue has no public parameterless constructor and no creator was given.
            return Activator.CreateInstance<TValue>();
        }

        private TKey KeyFromNode(DifferenceTreeNode node)
        {
            if (_keyTaker != null)
                return _keyTaker(node);
            // Looks up the key child by name, for example the "Id" child of an item node, and
            // converts it with the Updater obtained for TKey.
            return (TKey) _keyUpdater.UpdateOrParse(node[KeyPropertyName], null);
        }

        public void UpdateFrom(DifferenceTreeNode node)
        {
            if (node.Action == NodeActions.Set)
                this.Clear();
            if (node.ChildCount == 0) return;

            foreach (var child in node.Children)
            {
                // The key is read even for removal, so a Remove child must still carry its key.
                TKey key = KeyFromNode(child);
                if (child.Action == NodeActions.Remove)
                {
                    Remove(key);
                }
                else
                {
                    TValue val;
                    if (!TryGetValue(key, out val))
                    {
                        Add(key, Updater.Update(child, CreateItem(key)));
                    }
                    else
                    {
                        // Updater.Update's return value is stored back, which matters when TValue
                        // is a value type or the update yields a new object. Replacing an entry
                        // fires only the indexer notification.
                        this[key] = Updater.Update(child, val);
                    }
                }
            }
        }
    }
}
