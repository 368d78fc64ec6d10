/*
 * Matches Subscriber.OnSubscriberActive, which reacts only when the active flag changes.
 */
namespace MelreLio.ESB
{
    public delegate void OnSubscriberActiveDelegate(bool active, string location);
}
