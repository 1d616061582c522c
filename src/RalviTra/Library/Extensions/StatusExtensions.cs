using FennoRo.Network;

namespace RalviTra.Library.Extensions
{
    public static class StatusExtensions
    {
        /// <summary>
        /// Returns the status with the flag set. An enum is a value, so the caller must store the
        /// result to change its own status.
        /// </summary>
        public static Status Add(this Status status, Status flag)
        {
            return status | flag;
        }

        /// <summary>
        /// Returns the status with the flag cleared. An enum is a value, so the caller must store
        /// the result to change its own status.
        /// </summary>
        public static Status Remove(this Status status, Status flag)
        {
            return status & ~flag;
        }
    }
}
