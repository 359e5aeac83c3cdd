/*
 * Keeps a registry of menu items keyed by generated string ids in a ConcurrentDictionary.
 * Subclasses add and remove items by id and get errors for blank, duplicate or missing ids. The
 * public lookups rebuild the id from a display name and a command flag, then return the stored
 * object cast to the requested type.
 */
using NB.Common;
using RALRITIA.UI;
using System;
using System.Collections.Concurrent;

namespace DormeLix
{
    public class MenuControllerBase
    {
        ConcurrentDictionary<string, object> _itemsDic = new ConcurrentDictionary<string, object>();

        protected virtual string CreateId(string name, bool isCommand)
        {
            // For example, CreateId("Print", true) returns "NB_Command_Print" and
            // CreateId("Print", false) returns "NB_Other_Print".
            return $"NB_{(isCommand ? "Command" : "Other")}_{name}";
        }
        protected virtual void AddItem(string id, object item)
        {
            if (StringHelper.IsNullOrWhiteSpace(id))
            {
                throw new InvalidOperationException($"项标识不能为空，item.Id：{(id == null ? "NULL" : id)}");
            }
            // TryAdd fails on an existing key, so a second item with the same id throws instead of
            // replacing the first.
            if (!_itemsDic.TryAdd(id, item))
            {
                throw new InvalidOperationException($"项标识[{id}]已存在");
            }
        }
        protected virtual void RemoveItem(string id)
        {
            if (StringHelper.IsNullOrWhiteSpace(id))
            {
                throw new InvalidOperationException($"项标识不能为空，item.Id：{(id == null ? "NULL" : id)}");
            }
            object obj;
            if (!_itemsDic.TryRemove(id, out obj))
            {
                throw new InvalidOperationException($"项标识[{id}]不存在");
            }
        }
        public TItem GetCommandItem<TItem>(string name) where TItem : class
        {
            return GetItem<TItem>(name, true);
        }
        public TItem GetItem<TItem>(string name, bool isCommand) where TItem : class
        {
            var id = CreateId(name, isCommand);
            object obj = null;
            if (_itemsDic.TryGetValue(id, out obj))
            {
                // A stored object of a different type also gives null here, the same result as a
                // missing id.
                return obj as TItem;
            }
            return null;
        }
    }
}
