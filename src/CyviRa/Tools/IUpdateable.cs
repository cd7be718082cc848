namespace CyviRa.Tools
{
    /// <summary>
    /// Object updated by the UpdateManager instead of its own Update/FixedUpdate.
    /// </summary>
    public interface IUpdateable
    {
        void ManagedUpdate();
        void ManagedFixedUpdate();
    }
}
