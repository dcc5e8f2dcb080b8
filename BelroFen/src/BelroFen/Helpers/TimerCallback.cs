/*
 * Callback shape that takes one state object and returns nothing.
 */
namespace BelroFen.Helpers
{
    internal delegate void TimerCallback(object state);
}
