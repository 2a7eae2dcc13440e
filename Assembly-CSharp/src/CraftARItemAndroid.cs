/*
 * Android implementation of an item, backed by a Java object reached through AndroidJavaObject.
 * Each getter calls the named Java method on every call, so values are not cached. The exception
 * is the item type, which is decided once in the constructor from isAR. UpdateItemStatus pulls
 * reference size, rotation, translation and tracked state from Java into the public fields of the
 * base class, where CraftARItemAR.Update reads them.
 */
using System;
using UnityEngine;

public class CraftARItemAndroid : CraftARItemImplementation
{
    public AndroidJavaObject mNativeAndroidItem;
    CraftARItem.CraftARItemType mItemType;
    
    public CraftARItemAndroid (AndroidJavaObject androidItem)
    {
        this.mNativeAndroidItem = androidItem;
        bool isAR = mNativeAndroidItem.Call<bool>("isAR");
      
        // Fixed for the object's lifetime: true gives an AR item and false gives an information
        // item.
        this.mItemType = isAR == true ? CraftARItem.CraftARItemType.CraftARItemTypeAR : CraftARItem.CraftARItemType.CraftARItemTypeInformation;
        
        // Neutral pose until the first UpdateItemStatus call.
        this.isTracked = false;
        this.itemRotation = Quaternion.identity;
        this.itemTranslation = new Vector3(0, 0, 0);
        this.referenceImageSize = new Vector2(0, 0);
    }
    
    public override String GetItemUUID()
    {
        String uuid = mNativeAndroidItem.Call<String>("getItemId");
        return uuid;
    }
    
    public override String GetItemName()
    {
        String name = mNativeAndroidItem.Call<String>("getItemName");
        return name;
    }
    
    public override String GetItemURL()
    {
        String url= mNativeAndroidItem.Call<String>("getUrl");
        return url;
    }
    
    public override String GetItemCustom()
    {
        String custom = mNativeAndroidItem.Call<String>("getCustom");
        return custom;
    }
    
    /// <summary>
    /// Uses only the first entry of the Java contents list and reads its mBundleUrl field directly.
    /// An empty list returns null.
    /// </summary>
    public override String GetContentBundleURL()
    {
        AndroidJavaObject contents = mNativeAndroidItem.Call<AndroidJavaObject>("getContents");
        int size = contents.Call<int>("size");
        if (size > 0)
        {
            AndroidJavaObject content = contents.Call<AndroidJavaObject>("get", 0);
            return content.Get<String>("mBundleUrl");
        } else {
            return null;
        }
    }
    
    public override CraftARItem.CraftARItemType GetItemType()
    {
        return this.mItemType;
    }

    /// <summary>
    /// The reference size comes back as ints and is stored as floats. The quaternion and
    /// translation components come back as doubles and are cast to float.
    /// </summary>
    public override void UpdateItemStatus()
    {
        // The component writes work because referenceImageSize is a field. On a property,
        // assigning to .x of a struct would not compile.
        this.referenceImageSize.x = mNativeAndroidItem.Call<int>("getReferenceWidth");
        this.referenceImageSize.y = mNativeAndroidItem.Call<int>("getReferenceHeight");
        
        AndroidJavaObject itemRotation = mNativeAndroidItem.Call<AndroidJavaObject>("getItemRotation");
        // A null rotation from Java keeps the previous value, which is identity before the first
        // successful read. The same applies to translation below.
        if (itemRotation != null)
        {
            this.itemRotation.w = (float)itemRotation.Call<double>("getW");
            this.itemRotation.x = (float)itemRotation.Call<double>("getX");
            this.itemRotation.y = (float)itemRotation.Call<double>("getY");
            this.itemRotation.z = (float)itemRotation.Call<double>("getZ");
        }

        
        AndroidJavaObject itemTrans = mNativeAndroidItem.Call<AndroidJavaObject>("getItemTranslation");
        if (itemTrans != null) {
            this.itemTranslation.x = (float)itemTrans.Call<double>("getX");
            this.itemTranslation.y = (float)itemTrans.Call<double>("getY");
            this.itemTranslation.z = (float)itemTrans.Call<double>("getZ");
        }        
        this.isTracked = mNativeAndroidItem.Call<bool>("isTracked");
    }
}
