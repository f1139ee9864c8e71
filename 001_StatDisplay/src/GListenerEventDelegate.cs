/*
 * Declares the handler signature for listener post events, carrying GListenerPostArgs.
 */
namespace StatDisplay
{
    public delegate void GListenerEventDelegate(GListenerPostArgs e);
}
