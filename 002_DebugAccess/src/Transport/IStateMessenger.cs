namespace Transport
{
    using System;

    /// <summary>
    /// Passes states between the service and the UI through shared memory.
    /// </summary>
    public interface IStateMessenger
    {
        /// <summary>
        /// Writes the service's state for the UI ("1" connecting, "2" idle, "3" in use, "4" offline).
        /// </summary>
        void SendStateToUI(String message);

        /// <summary>
        /// Reads the UI's command ("Kill").
        /// </summary>
        String GetStateFromUI();

        /// <summary>
        /// Writes the UI's command slot.
        /// </summary>
        void SetStateTo(String message);
    }
}
