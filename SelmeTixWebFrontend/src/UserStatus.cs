/*
 * Presence states a user can show, with Unknown as the zero default.
 */
namespace SelmeTix.WebFrontend
{
    public enum UserStatus
    {
        Unknown = 0,
        Online = 1,
        Away = 2,
        Busy = 3,
        Invisible = 4
    }
}
