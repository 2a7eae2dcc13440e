using System;
using System.Collections.Generic;

/// <summary>
/// CraftAROnDeviceCollection class defines a public interface for accessing 
/// On-device IR collection stored in framework. It serves as a bridge between
/// on-device IR collection managed by HAL, and unity application which calls
/// HAL. Implementation is done by CraftAROnDeviceCollectionImplementation.
/// This class supports on platform specific callbacks by implementing ICraftAROnDeviceCollectionCallbacks 
/// interface. To get callbacks user needs to declare class which 
/// implements CraftAROnDeviceCollectionCallbacks interface, and 
/// setCraftAROnDeviceCollectionCallbacksHandler() method in order to set
/// instance handling callbacks.
/// </summary>
public class CraftAROnDeviceCollection : ICraftAROnDeviceCollectionCallbacks
{
    /// <summary>
    /// Null until a handler is set. While it stays null, the three Sync callbacks below are
    /// dropped.
    /// </summary>
    private CraftAROnDeviceCollectionCallbacks callbacksHandler;
    protected CraftAROnDeviceCollectionImplementation collectionImplementation;

    /// <summary>
    /// CraftAROnDeviceCollectionCallbacks interface defines callbacks which 
    /// need to be implemented by handler class if it wishes to get callback notifications.
    /// There're following callbacks implemented defined right now:
    ///  - SyncFinished(CraftAROnDeviceCollection cl)
    ///  - SyncProgress(CraftAROnDeviceCollection cl, float progress)
    ///  - SyncFailed(CraftAROnDeviceCollection cl, CraftARError error)
    /// </summary>
    public interface CraftAROnDeviceCollectionCallbacks {

        /// <summary>
        /// SyncFinished callback is notified when On-device IR collection
        /// syncing mechanism finishes a synchronization request, and 
        /// all collection items are downloaded and refreshed. After this
        /// callback is notified, user can start calling ListItems() method
        /// to get list of collection item uuids.
        /// </summary>
        void SyncFinished(CraftAROnDeviceCollection collection);

        /// <summary>
        /// SyncProgress callback is notified every time when synchronization
        /// of On-device IR collection is in progress. Progress is reported
        /// after each item has been successfully downloaded. Progress is float
        /// ranged from 0 to 1.
        /// </summary>
        void SyncProgress(CraftAROnDeviceCollection collection, float progress);

        /// <summary>
        /// SyncFailed callback is notified when synchronization process of 
        /// On-device IR collections has failed. It means that at least one of 
        /// the items has failed downloading or generating its data. 
        /// CraftARError error parameter can be used for quering information 
        /// about an error which happend. Examples of CraftARError:
        /// 
        /// - 'COLLECTION_MISSING_FILES'
        /// This error can happen if user tries to add On-device IR collection 
        /// using addCollectionFromBundle(String path), and at some point 
        /// another item is not there at the described location.
        /// </summary>
        void SyncFailed(CraftAROnDeviceCollection collection, CraftARError error);

    }

    

    /// <summary>
    /// Constructor of CraftAROnDeviceCollection class is used internally by 
    /// CraftARCollectionManager, and it assumes that CraftAROnDeviceCollection
    /// will get a proper implementation object named CraftAROnDeviceCollectionImplementation.
    /// </summary>
    public CraftAROnDeviceCollection(CraftAROnDeviceCollectionImplementation cImpl)
    {
        // Links wrapper and implementation both ways, so cImpl must not be null. Wrapping the same
        // implementation again points its collection at the newer wrapper.
        this.collectionImplementation = cImpl;
        cImpl.collection = this;
    }

    public CraftAROnDeviceCollectionImplementation CollectionImplementation
    {
        get {
            return collectionImplementation;
        }
    }
    
    /// <summary>
    /// User can set CraftAROnDeviceCollectionCallbacks instance which will 
    /// handle callbacks from CraftAROnDeviceCollection
    /// </summary>
    /// <param name="callbacksHandler">
    /// Instance of class which implements CraftAROnDeviceCollectionCallbacks
    /// </param>
    public void setCraftAROnDeviceCollectionCallbacksHandler(CraftAROnDeviceCollectionCallbacks callbacksHandler)
    {
        // Replaces any earlier handler; passing null stops notifications.
        this.callbacksHandler = callbacksHandler;
    }

    /// <summary>
    /// CraftAROnDeviceCollection has an UUID which is unique to it.
    /// UUID stays the same as far as collection exists in framework. 
    /// If collection gets deleted and added again UUID will be generated
    /// again. UUID returned is in standard UUID format.
    /// </summary>
    /// <returns>UUID of on-device IR collection in standard UUID format.</returns>
    public String GetUUID()
    {
        // This and the other query methods ask the implementation every time and keep no copy.
        return collectionImplementation.GetUUID();
    }

    /// <summary>
    /// User can get name of collection by calling GetName() method.
    /// Name of collection is its identifier, it is used for a simple 
    /// identification. Unless name of on-device IR collection is not
    /// changed from CraftAR web admin, or from externally set collection 
    /// bundle the name returned will be name of token for which collection
    /// is downloaded (it is actually the name of collection container, or 'card'
    /// in CraftAR web admin interface).
    /// </summary>
    /// <returns>name of on-device IR collection.</returns>
    public String GetName()
    {
        return collectionImplementation.GetName();
    }
    
    /// <summary>
    /// List<string> Representation of JSONArray which is returned 
    /// by detail request method for 'COLLECTION' object type.
    /// </summary>
    /// <returns>List of tokens which were used for acquiring
    /// on-device IR collection.</returns>
    public List<String> GetTokens()
    {
        return collectionImplementation.GetTokens();
    }

    /// <summary>
    /// User can start downloading collection items by calling Sync() method.
    /// This method uses the provided token.
    /// Items in collection get downloaded, and data is regenerated. User can 
    /// check status of item synchronization process by registering 
    /// CraftAROnDeviceCollectionCallbacks which handles callbacks 
    /// from ICraftAROnDeviceIRCollectionCallback. User can list newly downloaded 
    /// items by calling ListItems method of CraftAROnDeviceCollection.
    /// </summary>
    public void Sync(String token)
    {
        // Progress and results come back through SyncProgress, SyncFinished or SyncFailed on this
        // object.
        collectionImplementation.Sync(token);
    }

    /// <summary>
    /// Sync() method uses tokens from already added collection. 
    /// </summary>
    public void Sync()
    {
        collectionImplementation.Sync();
    }

    /// <summary>
    /// Method returns a list of uuids of items added in collection.
    /// As soon as all items are synced, and collection is ready for tracking,
    /// CraftAROnDeviceCollectionCallbacks will be notified about it.
    /// Items which are not downloaded, or are corrupted are not included.
    /// </summary>
    /// <returns>List of uuids of items</returns>
    public List<String> ListItems()
    {
        return collectionImplementation.ListItems();
    }
    
    /// <summary>
    /// Method returns a representation of CraftARItem according to provided uuid.
    /// </summary>
    public CraftARItem GetItem(String uuid)
    {
        return collectionImplementation.GetItem(uuid);
    }

    /// <summary>
    /// Method defines callback mechanism between Platform specific impelmentation
    /// and callback handler.
    /// </summary>
    public void SyncFinished()
    {
        // Called from the platform side. Forwards to the handler, passing this wrapper as the
        // collection.
        if (callbacksHandler != null)
            callbacksHandler.SyncFinished(this);
    }

    /// <summary>
    /// Method defines callback mechanism between Platform specific impelmentation
    /// and callback handler.
    /// </summary>
    public void SyncProgress(float progress)
    {
        // progress is passed through unchanged; the documented range is 0 to 1.
        if (callbacksHandler != null)
            callbacksHandler.SyncProgress(this, progress);
    }

    /// <summary>
    /// Method defines callback mechanism between Platform specific impelmentation
    /// and callback handler.
    /// </summary>
    public void SyncFailed(CraftARError error)
    {
        // Forwards the error unchanged. With no handler set, the failure is not reported anywhere.
        if (callbacksHandler != null)
            callbacksHandler.SyncFailed(this, error);
    }
}
