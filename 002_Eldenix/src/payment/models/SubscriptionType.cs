/*
 * A subscription is either SIMPLE or PACKET.
 */
using Eldenix.connection.models;

namespace Eldenix.payment.models
{
    public enum SubscriptionType
    {
        SIMPLE, PACKET
    }
}
