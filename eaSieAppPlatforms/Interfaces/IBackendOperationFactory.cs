namespace eaSieAppPlatforms.Interfaces
{
    /// <summary>
    /// Named operations handing a backend result between the UI and a waiting task.
    /// </summary>
    public interface IBackendOperationFactory
    {
        IEaSieBackendAsyncOperation CreateOperation(string name);

        /// <summary>
        /// Operations are keyed by name; a second call with the same name can reach the same
        /// operation.
        /// </summary>
        IEaSieBackendAsyncOperation GetOrCreateOperation(string name);

        bool RemoveOperation(string name);
    }
}
