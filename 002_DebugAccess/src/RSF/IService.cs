namespace RSF
{
    using System;

    /// <summary>
    /// A service registered with the PC.
    /// </summary>
    public interface IService
    {
        String Name { get; }

        /// <summary>
        /// RSF channel: 1 for the first service registered, 2 for the next.
        /// </summary>
        uint Channel { get; }
    }
}
