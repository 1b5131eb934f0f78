/*
 * Callback signature that takes one CGuidString argument and returns no value.
 */
using lanvaria.Objects;

namespace galriTra.Admin.Numbers.Sub
{
    public delegate void MethodInvokerCGuidString(CGuidString gs);
}
