/*
 * Backs one on-device collection with a Java collection object, forwarding queries and sync
 * commands by Java method name and copying returned Java lists into C# string lists. The
 * constructor registers the object in colImplementations under its uuid, which is how the
 * manager's listener finds it for sync outcomes. Those outcomes reach the owning collection only
 * when one is set, and progress and error details are read from the Java object at that moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps a Java collection object and registers itself under its uuid, where the manager's
/// listener finds it for sync outcomes.
/// </summary>
public class CraftAROnDeviceCollectionAndroid : CraftAROnDeviceCollectionImplementation
{
    public AndroidJavaObject mNativeAndroidCollection;

    public CraftAROnDeviceCollectionAndroid (AndroidJavaObject androidCollection)
    {
        this.mNativeAndroidCollection = androidCollection;
        // GetUUID asks the Java object, so the field must be set first; assigning by index
        // replaces any implementation registered earlier under the same uuid.
        colImplementations[GetUUID()] = this;
    }

    private static List<String> ToList(AndroidJavaObject javaList)
    {
        List<String> list = new List<String>();
        int size = javaList.Call<int>("size");
        for (int i = 0; i < size; i++)
            list.Add(javaList.Call<String>("get", i));
        return list;
    }

    public override String GetUUID()
    {
        return mNativeAndroidCollection.Call<String>("getUUID");
    }

    public override String GetName()
    {
        return mNativeAndroidCollection.Call<String>("getName");
    }

    public override List<String> GetTokens()
    {
        return ToList(mNativeAndroidCollection.Call<AndroidJavaObject>("getTokens"));
    }

    public override void Sync(String token)
    {
        mNativeAndroidCollection.Call("sync", token);
    }

    public override void Sync()
    {
        mNativeAndroidCollection.Call("sync");
    }

    public override List<String> ListItems()
    {
        return ToList(mNativeAndroidCollection.Call<AndroidJavaObject>("listItems"));
    }

    public override CraftARItem GetItem(String uuid)
    {
        AndroidJavaObject javaItem = mNativeAndroidCollection.Call<AndroidJavaObject>("getItem", uuid);
        if (javaItem == null)
            return null;
        // The item type picks the wrapper: AR items become CraftARItemAR, any other type a plain
        // CraftARItem.
        CraftARItemAndroid item = new CraftARItemAndroid(javaItem);
        if (item.GetItemType() == CraftARItem.CraftARItemType.CraftARItemTypeAR)
            return new CraftARItemAR(item);
        return new CraftARItem(item);
    }

    public override void SyncFinished()
    {
        if (collection != null)
            collection.SyncFinished();
    }

    public override void SyncProgress()
    {
        if (collection != null)
            collection.SyncProgress(mNativeAndroidCollection.Call<float>("getSyncProgress"));
    }

    public override void SyncFailed()
    {
        if (collection != null)
            collection.SyncFailed(new CraftARError(mNativeAndroidCollection.Call<String>("getLastErrorCode"), mNativeAndroidCollection.Call<String>("getLastErrorMessage")));
    }
}
