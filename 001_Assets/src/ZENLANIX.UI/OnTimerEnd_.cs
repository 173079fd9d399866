/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace ZENLANIX.UI
{
    public delegate void OnTimerEnd_();
}
