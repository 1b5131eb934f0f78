/*
 * Declares the callback signature for events that carry a CCallCenterOperator.
 */
using lanvaria.Objects;

namespace galriTra.CallCenter.Operators
{
    public delegate void CCOperatorEventHandler(CCallCenterOperator cOperator);
}
