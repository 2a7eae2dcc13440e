/// <summary>
/// Outcomes of a collection's sync, reported by its platform implementation.
/// </summary>
public interface ICraftAROnDeviceCollectionCallbacks
{
    void SyncFinished();
    void SyncProgress(float progress);
    void SyncFailed(CraftARError error);
}
