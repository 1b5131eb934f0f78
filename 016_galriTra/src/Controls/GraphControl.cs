/*
 * Declares a callback for a selected diagram item and its index, and interval choices whose values
 * match their names.
 */
using System.Windows.Forms;

namespace galriTra.Controls
{
    public delegate void ItemSelected_handler(lanvariaCircleDiagrammItem ACDI, int index);

    public enum GraphInterval
    {
        min_1 = 1,
        min_5 = 5,
        min_10 = 10,
        min_20 = 20,
        min_30 = 30,
        min_60 = 60,
    }
}
