// Stand-in for the device's Java side: craftar.device.CollectionManager, storing collections from JSON bundle files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using java.util;

namespace craftar.device
{
    /// <summary>
    /// Adds and deletes collections in the device's storage, shared by every manager. Outcomes go to the
    /// listener's Invoke(name, args) at once.
    /// </summary>
    public class CollectionManager
    {
        internal static List<OnDeviceCollection> collections = new List<OnDeviceCollection>();
        static Dictionary<String, OnDeviceCollection> known = new Dictionary<String, OnDeviceCollection>();
        internal static String syncUrl;
        object listener;

        public CollectionManager(object listener)
        {
            this.listener = listener;
        }

        internal static void call(object listener, String name, params object[] args)
        {
            listener.GetType().GetMethod("Invoke", new[] { typeof(String), typeof(object[]) }).Invoke(listener, new object[] { name, args });
        }

        /// <summary>The bundle at a path or file:// URL, or null when it is missing or unreadable.</summary>
        internal static JsonNode read(params String[] parts)
        {
            try {
                String path = Path.Combine(parts);
                return JsonNode.Parse(File.ReadAllText(path.StartsWith("file:") ? new Uri(path).LocalPath : path));
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>The bundle of a token under the sync URL, or null.</summary>
        internal static JsonNode readToken(String token)
        {
            return String.IsNullOrEmpty(token) ? null : read(syncUrl, token + ".json");
        }

        public void setCollectionSyncURL(String url)
        {
            syncUrl = url;
        }

        public void addCollectionFromBundle(String path)
        {
            add(read(path), null);
        }

        public void addCollectionWithToken(String token)
        {
            add(readToken(token), token);
        }

        /// <summary>A stored uuid is replaced in place, so each uuid keeps one collection object.</summary>
        void add(JsonNode bundle, String token)
        {
            String uuid = bundle == null ? null : (String)bundle["uuid"];
            if (uuid == null) {
                call(listener, "addCollectionFailed");
                return;
            }
            OnDeviceCollection c;
            if (!known.TryGetValue(uuid, out c))
                known[uuid] = c = new OnDeviceCollection();
            c.listener = listener;
            c.load(bundle, token, p => call(listener, "addCollectionProgress", p));
            if (!collections.Contains(c))
                collections.Add(c);
            call(listener, "collectionAdded", uuid);
        }

        public ArrayList getCollections()
        {
            ArrayList list = new ArrayList();
            list.AddRange(collections);
            return list;
        }

        public OnDeviceCollection getCollectionWithToken(String token)
        {
            return collections.Find(c => c.tokens.Contains(token));
        }

        public void deleteCollectionWithToken(String token)
        {
            delete(getCollectionWithToken(token));
        }

        public void deleteCollection(String uuid)
        {
            delete(collections.Find(c => c.uuid == uuid));
        }

        void delete(OnDeviceCollection c)
        {
            call(listener, collections.Remove(c) ? "collectionDeleted" : "deleteCollectionFailed");
        }
    }
}
