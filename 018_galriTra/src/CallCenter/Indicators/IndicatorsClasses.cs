/*
 * Declares the indicator page and id-type enumerations and the callback signatures that indicator
 * controls use for value changes, icon graph clicks and deselection.
 */
using System;
using lanvaria.Objects;
using System.Windows.Forms;
using System.Drawing;

namespace galriTra.CallCenter.Indicators
{
    public enum EIndicatorPage
    {
        /// <summary>
        /// Numbering starts at 1, so a default-initialised field holds 0, which names no page.
        /// </summary>
        Values = 1,
        Graphics = 2
    }

    public enum EIdType
    {
        Int = 1,
        Guid = 2
    }

    public delegate void GraphValueChangedDelegate();
    public delegate void IconGraphClickDelegate(GraphsItemInfo item, IndicatorsIconGraphControl parent);
    public delegate void IconGraphDeselectDelegate();
}
