using System;
using UnityEngine;

/// <summary>
/// Item of a collection, as the platform implementation reports it. The ARItem prefab's root carries
/// one, whose uuid CraftARItemEditor shows.
/// </summary>
public class CraftARItem : MonoBehaviour
{
    public enum CraftARItemType
    {
        CraftARItemTypeAR,
        CraftARItemTypeInformation
    }

    public String uuid;
    public String itemName;
    public String url;
    public String custom;

    protected CraftARItemImplementation itemImplementation;

    public CraftARItem ()
    {
    }

    public CraftARItem (CraftARItemImplementation item)
    {
        this.itemImplementation = item;
        this.uuid = item.GetItemUUID();
        this.itemName = item.GetItemName();
        this.url = item.GetItemURL();
        this.custom = item.GetItemCustom();
    }
}
