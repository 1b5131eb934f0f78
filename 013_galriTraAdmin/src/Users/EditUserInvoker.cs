/*
 * Callback signature that takes one CUser and returns a bool to its invoker.
 */
using lanvaria.Objects;

namespace galriTra.Admin.Users
{
    public delegate bool EditUserInvoker(CUser user);
}
