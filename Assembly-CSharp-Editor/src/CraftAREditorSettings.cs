/*
 * Holds the editor's service account settings and loads the account's collections.
 * ReloadCollections sends a request, waits for it to finish, and reads the JSON "objects" list. It
 * fills a dictionary keyed by collection name and a name array in the same order. HasCollections
 * and both GetCollection overloads read those two structures, so they reflect only the most recent
 * reload.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

public class CraftAREditorSettings
{
	
    //CraftAR API key
    public string API_KEY = "YourApiKey";
    public string API_COLLECTION_TOKEN = "YourCollectionToken";

    public static string CRAFTAR_BASE_URL = "https://my.craftar.net";


    public class API_COLLECTION
    {
        public string uuid;
        public string resource_uri;
        public string name;
        public API_COLLECTION(string _uuid, string _uri, string _name)
        {
            uuid = _uuid;
            resource_uri = _uri;
            name = _name;
        }

    }

    public Dictionary<string, API_COLLECTION> collections = new Dictionary<string, API_COLLECTION>();
    /// <summary>
    /// "None" is a placeholder meaning nothing is loaded; HasCollections tests for it.
    /// </summary>
    public string[] collection_names = { "None" };
    

    public CraftAREditorSettings()
    {
    }

    public Dictionary<string, API_COLLECTION>  ReloadCollections()
    {
        collections.Clear();
        // Both structures are reset first, so a failed request leaves an empty dictionary and only
        // the placeholder name.
        collection_names = new string[] { "None" };

        string url_colls = CRAFTAR_BASE_URL + "/api/v0/collection/?api_key=" + API_KEY;

        // The loop below waits until the request completes, so the method returns only after a
        // full response.
        WWW www_colls = new WWW(url_colls);
        while (!www_colls.isDone) ;
        if (www_colls.error == null)
        {
            List<string> names = new List<string>();
            JSONObject response = new JSONObject(www_colls.text, false);
            JSONObject objects = response["objects"];
            for (var i = 0; i < objects.list.Count; i++)
            {
                JSONObject collection = objects[i];
                API_COLLECTION api_coll = new API_COLLECTION(collection["uuid"].str, collection["resource_uri"].str, collection["name"].str);
                // Collections are listed by name: of two with the same name, the first is kept.
                if (collections.ContainsKey(api_coll.name))
                    continue;
                collections.Add(api_coll.name, api_coll);
                names.Add(api_coll.name);
            }
            // With zero objects, the names stay as the placeholder.
            if (objects.list.Count > 0)
            {
                collection_names = names.ToArray();
            }
        }
        else
        {
            UnityEngine.Debug.LogError(www_colls.error);
        }
        return this.collections;
    }

    public void UploadItem(string itemName, string collectionName, GameObject g, bool android, bool ios)
    {
    }

    public bool HasCollections()
    {
        // For example, after loading "A" and "B" the array is {"A","B"} and this returns true.
        return (collection_names.Length > 0 && collection_names[0] != "None");
    }
    public API_COLLECTION GetCollection(string collection_name)
    {
        return collections[collection_name];
    }
    public API_COLLECTION GetCollection(int array_pos)
    {
        // The position indexes the name array. With only the placeholder, position 0 gives "None",
        // which is a dictionary key only if a collection has that name.
        return collections[collection_names[array_pos]];
    }
}
