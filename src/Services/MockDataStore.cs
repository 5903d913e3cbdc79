/*
 * Keeps Item objects in an in-memory list seeded with six entries, each given a fresh GUID string
 * as its id, and serves them through IDataStore<Item>. Every method completes synchronously by
 * awaiting Task.FromResult, and nothing outlives the instance. Lookups match on Id and act on the
 * first match.
 */
using Civic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Civic.Services
{
    public class MockDataStore : IDataStore<Item>
    {
        List<Item> items;

        public MockDataStore()
        {
            items = new List<Item>()
            {
                new Item { Id = Guid.NewGuid().ToString(), Text = "Problem Title 1", Status = "This is an item description." },
                new Item { Id = Guid.NewGuid().ToString(), Text = "Problem Title 2", Status = "This is an item description." },
                new Item { Id = Guid.NewGuid().ToString(), Text = "Problem Title 3", Status = "This is an item description." },
                new Item { Id = Guid.NewGuid().ToString(), Text = "Problem Title 4", Status = "This is an item description." },
                new Item { Id = Guid.NewGuid().ToString(), Text = "Problem Title 5", Status = "This is an item description." },
                new Item { Id = Guid.NewGuid().ToString(), Text = "Problem Title 6", Status = "This is an item description." }
            };
        }

        /// <summary>
        /// Appends without checking for an existing id, so duplicates are kept.
        /// </summary>
        public async Task<bool> AddItemAsync(Item item)
        {
            items.Add(item);

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Removes the first item with the same id and then appends the new one, so an updated item
        /// moves to the end. With no match, FirstOrDefault yields null and the item is still
        /// appended. Returns true in every case.
        /// </summary>
        public async Task<bool> UpdateItemAsync(Item item)
        {
            var _item = items.Where((Item arg) => arg.Id == item.Id).FirstOrDefault();
            items.Remove(_item);
            items.Add(item);

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Returns true whether or not any item had this id.
        /// </summary>
        public async Task<bool> DeleteItemAsync(string id)
        {
            var _item = items.Where((Item arg) => arg.Id == id).FirstOrDefault();
            items.Remove(_item);

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Yields null when no item has this id.
        /// </summary>
        public async Task<Item> GetItemAsync(string id)
        {
            return await Task.FromResult(items.FirstOrDefault(s => s.Id == id));
        }

        /// <summary>
        /// forceRefresh is ignored; the internal list itself is returned, so later adds and removes
        /// show through to the caller.
        /// </summary>
        public async Task<IEnumerable<Item>> GetItemsAsync(bool forceRefresh = false)
        {
            return await Task.FromResult(items);
        }
    }
}
