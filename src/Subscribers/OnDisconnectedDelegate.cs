/*
 * Disconnection callback signature; its flag defaults to false when omitted.
 */
namespace MelreLio.Subscribers
{
    public delegate void OnDisconnectedDelegate(bool initial = false);
}
