/*
 * Enumerations naming server access modes, badge reader connection kinds and relay command kinds,
 * each with an unknown member.
 */
namespace MIVENIX
{
    public enum ServerAccesType
    {
        ip,
        serial,
        inside,
        demo,
        unknown
    }

    public enum BadgeReaderConnection
    {
        keyboard,
        serial,
        unknown
    }

    public enum CommandRelayType
    {
        serial,
        phidget,
        unknown
    }
}
