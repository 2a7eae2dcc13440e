/*
 * Drives on-device collections on Android through a Java CollectionManager object built with a
 * proxy listener. Add, delete and sync-URL commands are forwarded by Java method name, and Java
 * collection objects come back wrapped as CraftAROnDeviceCollection. Add and delete outcomes go
 * from the Listener proxy through this manager's overrides to the handler given to the
 * constructor. Sync outcomes bypass the manager and go to the implementation registered for the
 * collection's uuid, which Wrap reuses together with its existing collection wrapper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// Android collection manager: commands go to the Java CollectionManager, whose listener proxy
    /// brings the outcomes back. Sync outcomes go to the collection registered for their uuid.
    /// </summary>
    public class CraftARCMInterfaceAndroid : CraftARCollectionManagerInterface
    {
        /// <summary>
        /// Java reaches these methods by name through the proxy, so each name and parameter type
        /// has to match the Java listener interface; a renamed method no longer receives its
        /// callback.
        /// </summary>
        class Listener : AndroidJavaProxy
        {
            CraftARCMInterfaceAndroid manager;

            public Listener(CraftARCMInterfaceAndroid manager) : base("craftar.device.CollectionManagerListener")
            {
                this.manager = manager;
            }

            void collectionAdded(String uuid) { manager.CollectionAdded(uuid); }
            void addCollectionFailed() { manager.AddCollectionFailed(); }
            void addCollectionProgress(float progress) { manager.AddCollectionProgress(progress); }
            void collectionDeleted() { manager.CollectionDeleted(); }
            void deleteCollectionFailed() { manager.DeleteCollectionFailed(); }
            /// <summary>
            /// When no implementation is registered for the uuid, the lookup gives null and ?.
            /// drops the outcome; Wrap creates and registers one the first time a collection with
            /// that uuid is listed.
            /// </summary>
            void syncProgress(String uuid) { CraftAROnDeviceCollectionImplementation.implementationForUUID(uuid)?.SyncProgress(); }
            void syncFinished(String uuid) { CraftAROnDeviceCollectionImplementation.implementationForUUID(uuid)?.SyncFinished(); }
            void syncFailed(String uuid) { CraftAROnDeviceCollectionImplementation.implementationForUUID(uuid)?.SyncFailed(); }
        }

        ICraftARCollectionManagerInterface callbackHandler;
        AndroidJavaObject mNativeAndroidManager;

        public CraftARCMInterfaceAndroid (ICraftARCollectionManagerInterface callbackHandler)
        {
            this.callbackHandler = callbackHandler;
            // callbackHandler is assigned above, so outcomes the Java manager reports once it
            // exists already reach the handler.
            mNativeAndroidManager = new AndroidJavaObject("craftar.device.CollectionManager", new Listener(this));
        }

        /// <summary>
        /// Reuses the implementation registered for the collection's uuid, and its wrapper.
        /// </summary>
        private CraftAROnDeviceCollection Wrap(AndroidJavaObject javaCollection)
        {
            // The lookup finds the implementation made by an earlier Wrap, because the
            // CraftAROnDeviceCollectionAndroid constructor registers itself under that uuid;
            // reusing it keeps one implementation per uuid for the sync callbacks to find.
            CraftAROnDeviceCollectionImplementation impl = CraftAROnDeviceCollectionImplementation.implementationForUUID(javaCollection.Call<String>("getUUID"));
            if (impl == null)
                impl = new CraftAROnDeviceCollectionAndroid(javaCollection);
            return impl.collection ?? new CraftAROnDeviceCollection(impl);
        }

        public override List<CraftAROnDeviceCollection> getCollections()
        {
            List<CraftAROnDeviceCollection> collections = new List<CraftAROnDeviceCollection>();
            // The Java list is copied into a new C# list through size() and get(i); an empty Java
            // list gives an empty result.
            AndroidJavaObject javaCollections = mNativeAndroidManager.Call<AndroidJavaObject>("getCollections");
            int size = javaCollections.Call<int>("size");
            for (int i = 0; i < size; i++)
                collections.Add(Wrap(javaCollections.Call<AndroidJavaObject>("get", i)));
            return collections;
        }

        public override void setCollectionSyncURL(String url)
        {
            mNativeAndroidManager.Call("setCollectionSyncURL", url);
        }

        public override CraftAROnDeviceCollection getCollectionWithToken(String token)
        {
            AndroidJavaObject javaCollection = mNativeAndroidManager.Call<AndroidJavaObject>("getCollectionWithToken", token);
            return javaCollection == null ? null : Wrap(javaCollection);
        }

        public override void addCollectionWithToken(String token)
        {
            mNativeAndroidManager.Call("addCollectionWithToken", token);
        }

        public override void addCollectionFromBundle(String path)
        {
            mNativeAndroidManager.Call("addCollectionFromBundle", path);
        }

        public override void deleteCollectionWithToken(String token)
        {
            mNativeAndroidManager.Call("deleteCollectionWithToken", token);
        }

        public override void deleteCollection(CraftAROnDeviceCollection collection)
        {
            // The Java side deletes by uuid, so only the wrapper's uuid is passed.
            mNativeAndroidManager.Call("deleteCollection", collection.GetUUID());
        }

        /// <summary>
        /// These overrides are what the Listener calls; each passes the outcome on to
        /// callbackHandler, and nothing happens when it is null.
        /// </summary>
        public override void AddCollectionFailed()
        {
            callbackHandler?.AddCollectionFailed();
        }

        public override void CollectionAdded(String uuid)
        {
            callbackHandler?.CollectionAdded(uuid);
        }

        public override void CollectionDeleted()
        {
            callbackHandler?.CollectionDeleted();
        }

        public override void DeleteCollectionFailed()
        {
            callbackHandler?.DeleteCollectionFailed();
        }

        public override void AddCollectionProgress(float progress)
        {
            callbackHandler?.AddCollectionProgress(progress);
        }
    }
}
