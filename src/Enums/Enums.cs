/*
 * Enumerations for connection status, tunnel protocol and split-tunneling choice. Each member's
 * value follows declaration order, starting from zero.
 */
namespace PelraLix.Enums
{
    public enum ConnectionStatusEnum
    {
        Connect,
        Disconnect,
        Connecting,
        Disconnecting
    }

    public enum ProtocolEnum
    {
        AUTO,
        UDP,
        TCP,
        IKEV2,
        PPTP,
        L2TP,
        WIREGUARD
    }

    public enum SplitTunnelingOptionsEnum
    {
        ALWAYS,
        NOT_ALLOW,
        ALLOW
    }

}
