/*
 * Declares a callback type that takes a histogram item and its index.
 */
namespace galriTra.Controls
{
    public delegate void ItemSelectedHistogramm_handler(lanvariaHistogrammItem hi, int index);
}
