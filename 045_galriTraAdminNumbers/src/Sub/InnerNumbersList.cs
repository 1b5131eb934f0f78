/*
 * Delegate types for the numbers list: one carries a selected CNumberPlan, the other a
 * CGuidString.
 */
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra.Controls;
using Microsoft.Win32;

namespace galriTra.Admin.Numbers.Sub
{
    public delegate void InnerNumbersListEventHandler(CNumberPlan numberPlan);
    public delegate void MethodInvokerCGuidString(CGuidString gs);
}
