/*
 * Platform-neutral item contract. The public pose fields are written by UpdateItemStatus and read
 * by CraftARItemAR.Update, so they are current only after that call.
 */
using System;
using UnityEngine;

public abstract class CraftARItemImplementation
{
    public Quaternion itemRotation;
    public Vector3 itemTranslation;
    public Vector2 referenceImageSize;
    public bool isTracked;

    public abstract String GetItemUUID();
    public abstract String GetItemName();
    public abstract String GetItemURL();
    public abstract String GetItemCustom();
    public abstract String GetContentBundleURL();
    public abstract CraftARItem.CraftARItemType GetItemType();
    public abstract void UpdateItemStatus();
}
