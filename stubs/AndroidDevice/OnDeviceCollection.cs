// Stand-in for the device's Java side: craftar.device.OnDeviceCollection.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using java.util;

namespace craftar.device
{
    /// <summary>A stored collection. Sync reloads its items from a token's bundle under the sync URL.</summary>
    public class OnDeviceCollection
    {
        internal String uuid, name, errorCode, errorMessage;
        internal ArrayList tokens = new ArrayList();
        internal List<Item> items = new List<Item>();
        internal object listener;
        float progress;

        internal void load(JsonNode bundle, String token, Action<float> onProgress)
        {
            uuid = (String)bundle["uuid"];
            name = (String)bundle["name"];
            tokens.Clear();
            foreach (JsonNode t in bundle["tokens"]?.AsArray() ?? new JsonArray())
                tokens.add((String)t);
            if (token != null && !tokens.Contains(token))
                tokens.add(token);
            loadItems(bundle, onProgress);
        }

        /// <summary>Items of a known uuid are reloaded in place; progress is reported after each.</summary>
        void loadItems(JsonNode bundle, Action<float> onProgress)
        {
            JsonArray list = bundle["items"]?.AsArray() ?? new JsonArray();
            List<Item> old = items;
            items = new List<Item>();
            for (int i = 0; i < list.Count; i++) {
                Item item = old.Find(x => x.uuid == (String)list[i]["uuid"]) ?? new Item();
                item.load(list[i]);
                items.Add(item);
                onProgress((i + 1f) / list.Count);
            }
        }

        public String getUUID() { return uuid; }

        public String getName() { return name; }

        public ArrayList getTokens() { return tokens; }

        public void sync()
        {
            sync(tokens.Count > 0 ? (String)tokens[0] : null);
        }

        public void sync(String token)
        {
            JsonNode bundle = CollectionManager.readToken(token);
            if (bundle == null) {
                bool none = String.IsNullOrEmpty(token);
                errorCode = none ? "INVALID_TOKEN" : "COLLECTION_MISSING_FILES";
                errorMessage = none ? "No token to sync with" : "No bundle for token " + token;
                CollectionManager.call(listener, "syncFailed", uuid);
                return;
            }
            progress = 0;
            loadItems(bundle, p => {
                progress = p;
                CollectionManager.call(listener, "syncProgress", uuid);
            });
            progress = 1;
            CollectionManager.call(listener, "syncFinished", uuid);
        }

        public float getSyncProgress() { return progress; }

        public String getLastErrorCode() { return errorCode; }

        public String getLastErrorMessage() { return errorMessage; }

        public ArrayList listItems()
        {
            ArrayList list = new ArrayList();
            foreach (Item item in items)
                list.add(item.uuid);
            return list;
        }

        public Item getItem(String uuid)
        {
            return items.Find(x => x.uuid == uuid);
        }
    }
}
