using UnityEngine;

/// <summary>
/// Marks an editing aid, such as an ARItem's AR_Reference quad: the object is destroyed as soon as
/// play starts.
/// </summary>
public class DestroyOnStart : MonoBehaviour
{
    void Start ()
    {
        Destroy(gameObject);
    }
}
