/*
 * Abstract base for platform collection backends. Each instance points back to its
 * CraftAROnDeviceCollection, and the CraftAROnDeviceCollection constructor sets that link. A
 * static dictionary keyed by uuid lets implementationForUUID find a backend from a uuid alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class CraftAROnDeviceCollectionImplementation
{
    private CraftAROnDeviceCollection myCollection;
    /// <summary>
    /// Static, so one map is shared by every subclass and every instance.
    /// </summary>
    protected static Dictionary<String, CraftAROnDeviceCollectionImplementation> colImplementations = new Dictionary<String, CraftAROnDeviceCollectionImplementation>();

    public abstract String GetUUID();
    public abstract String GetName();
    public abstract List<String> GetTokens();
    public abstract void Sync(String token);
    public abstract void Sync();
    public abstract List<String> ListItems();
    public abstract CraftARItem GetItem(String uuid);
    public abstract void SyncFinished();
    public abstract void SyncProgress();
    public abstract void SyncFailed();

    /// <summary>
    /// Returns null when the uuid is not present, because TryGetValue sets the out value to
    /// default. A null uuid throws ArgumentNullException from the dictionary.
    /// </summary>
    public static CraftAROnDeviceCollectionImplementation implementationForUUID(String uuid) {
        CraftAROnDeviceCollectionImplementation impl = null;
        colImplementations.TryGetValue(uuid, out impl);
        return impl;
    }

    /// <summary>
    /// Set by the CraftAROnDeviceCollection constructor. It stays null for an implementation that
    /// was never wrapped.
    /// </summary>
    public CraftAROnDeviceCollection collection
    {
        get { return myCollection; }
        set { myCollection = value; }
    }
}
