/*
 * AR item that wraps a platform CraftARItemImplementation and keeps its own copy of that
 * implementation's tracking pose. Update asks the implementation to refresh its status, then
 * copies rotation, translation, reference size and tracked flag into private fields that the
 * read-only properties expose. SetUpdateWithTracking decides whether contentInstance follows
 * tracking or is forced visible.
 */
using System;
using UnityEngine;

public class CraftARItemAR : CraftARItem
{
    private Quaternion itemRotation;
    private Vector3 itemTranslation;
    private Vector2 referenceImageSize;
    private bool isTracked;
    /// <summary>
    /// Starts true, so by default content is expected to follow tracking.
    /// </summary>
    private bool updatesWithTracking = true;

    public String contentBundleURL;
    public GameObject content;

    [HideInInspector]
	public GameObject contentInstance;
    
    public float lastSeen;

    /// <summary>
    /// The bundle URL is read once at construction and is not refreshed by Update. On Android it is
    /// null when the item has no contents.
    /// </summary>
    public CraftARItemAR (CraftARItemImplementation item) : base(item)
    {
        this.contentBundleURL = itemImplementation.GetContentBundleURL();
        itemTranslation = Vector3.zero;
        itemRotation = Quaternion.identity;
    }

    public Quaternion ItemRotation {
        get {
            return itemRotation;
        }
    }
    
    public Vector3 ItemTranslation {
        get {
            return itemTranslation;
        }
    }
    
    public Vector2 ReferenceImageSize {
        get {
            return referenceImageSize;
        }
    }

    public bool IsTracked {
        get {
            return isTracked;
        }
    }

    /// <summary>
    /// UpdateItemStatus has to run first so the values copied afterwards are this frame's. The pose
    /// values are structs, so later changes on the implementation do not reach these fields until
    /// the next Update.
    /// </summary>
    public void Update()
    {
        this.itemImplementation.UpdateItemStatus();
        this.isTracked = itemImplementation.isTracked;
        this.referenceImageSize = itemImplementation.referenceImageSize;
        this.itemRotation = itemImplementation.itemRotation;
        this.itemTranslation = itemImplementation.itemTranslation;
    }

    public override String ToString()
    {
        return "CraftARItem: " + itemName;
    }

    public bool IsUpdatingWithTracking()
    {
        return updatesWithTracking;
    }

    /// <summary>
    /// Turning tracking-follow on hides content that is visible while the item is untracked, and
    /// otherwise leaves content as it is. Turning it off forces content visible.
    /// </summary>
    public void SetUpdateWithTracking(bool state)
    {
        updatesWithTracking = state;
        if (updatesWithTracking) {
            if (!isTracked && isContentEnabled()) {
                setContentEnabled(false);
            }
        } else {
            if (!isContentEnabled()) {
                setContentEnabled(true);
            }
        }
    }

    /// <summary>
    /// Does nothing while contentInstance is null.
    /// </summary>
    public void setContentEnabled(bool enabled)
	{
		if (contentInstance != null) {
			contentInstance.SetActive(enabled);
		}
    }

    /// <summary>
    /// activeSelf ignores parents, so this returns true even when an inactive parent hides the
    /// object.
    /// </summary>
    public bool isContentEnabled ()
    {
        if (contentInstance == null) {
            return false;
        }
        return contentInstance.activeSelf;
    }
}
