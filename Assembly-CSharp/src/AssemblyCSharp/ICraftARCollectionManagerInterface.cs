using System;

namespace AssemblyCSharp
{
    /// <summary>
    /// Handler given to CraftARCollectionManagerInterface.CreateCraftARCollectionManagerInterface:
    /// the manager forwards each outcome to it.
    /// </summary>
    public interface ICraftARCollectionManagerInterface
    {
        void AddCollectionFailed();

        void CollectionAdded(String uuid);

        void CollectionDeleted();

        void DeleteCollectionFailed();

        void AddCollectionProgress(float progress);
    }
}
