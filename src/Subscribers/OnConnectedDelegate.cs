/*
 * Connection callback signature; its flag defaults to false when omitted.
 */
namespace MelreLio.Subscribers
{
    public delegate void OnConnectedDelegate(bool initial = false);
}
