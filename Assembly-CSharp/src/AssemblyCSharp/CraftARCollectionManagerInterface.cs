/*
 * Abstract base for a collection manager that lists, fetches, adds, syncs and deletes on-device
 * collections and also takes add and delete results through its own abstract methods. Subclasses
 * supply every operation. The static factory logs and then returns a CraftARCMInterfaceAndroid
 * built around the given handler, since it has only that one return path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    public abstract class CraftARCollectionManagerInterface
    {
        /// <summary>
        /// Prefix put in front of every message that DebugLog writes to the Unity console.
        /// </summary>
        static string MODULE_NAME = "CraftARCollectionManager";
        
        protected CraftARCollectionManagerInterface ()
        {
        }
    
        private static void DebugLog(String log)
        {
            Debug.Log(MODULE_NAME + " " + log);
        }
    
        /// <summary>
        /// The platform is not checked here, so every caller gets the Android implementation.
        /// </summary>
        public static CraftARCollectionManagerInterface CreateCraftARCollectionManagerInterface(ICraftARCollectionManagerInterface callbackHandler) 
        {
            DebugLog("Android Interface");
            return new CraftARCMInterfaceAndroid(callbackHandler);
        }
        
        public abstract List<CraftAROnDeviceCollection> getCollections();
        
        public abstract void setCollectionSyncURL(String url);
        
        public abstract CraftAROnDeviceCollection getCollectionWithToken(String token);
        
        public abstract void addCollectionWithToken(String token);
        
        public abstract void addCollectionFromBundle(String path);
        
        public abstract void deleteCollectionWithToken(String token);
        
        public abstract void deleteCollection(CraftAROnDeviceCollection collection);
        
        /// <summary>
        /// These five abstract members carry results (add failed, added uuid, deleted, delete
        /// failed, add progress) rather than requests.
        /// </summary>
        public abstract void AddCollectionFailed();
        
        public abstract void CollectionAdded(String uuid);
        
        public abstract void CollectionDeleted();
        
        public abstract void DeleteCollectionFailed();
        
        public abstract void AddCollectionProgress(float progress);
    
    }
}
