/*
 * Contract for a workplace control that gets and sets its current operator.
 */
using System.Xml.Serialization;
using lanvaria.Objects;

namespace galriTra.CallCenter.Workplace
{
    public interface ICCWorkplaceControl
    {
        CCallCenterOperator Operator { get; set; }
    }
}
