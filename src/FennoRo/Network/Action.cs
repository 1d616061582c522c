/*
 * Callback shape that receives an Error plus any number of untyped result values.
 */
namespace FennoRo.Network
{
    public delegate void Action(Error error, params object[] param);
}
