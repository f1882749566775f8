/*
 * Names the access level a user holds: admin, ordinary user, or none.
 */
namespace Adobe.Sign.Utils
{
    public enum Role
    {
        ADMIN,
        USER,
        NONE
    }
}
