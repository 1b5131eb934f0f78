/*
 * Callback signature that takes one CNumberPlan and returns no value.
 */
using lanvaria.Objects;

namespace galriTra.Admin.Numbers.Sub
{
    public delegate void InnerNumbersListEventHandler(CNumberPlan numberPlan);
}
