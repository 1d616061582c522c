/*
 * Outcomes of network operations; None, value zero, marks no error.
 */
namespace FennoRo.Network
{
    public enum Error
    {
        None = 0,
        
        LoadFailed,
        PostFailed,
        NotAuthenticated,
        Canceled,
        IdNotFound,

        UnknownError
    }
}
