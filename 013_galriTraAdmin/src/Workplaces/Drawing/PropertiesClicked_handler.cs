/*
 * Callback signature that receives an untyped ArrayList of objects and returns no value.
 */
using System.Collections;

namespace galriTra.Admin.Workplaces.Drawing
{
    public delegate void PropertiesClicked_handler(ArrayList objects);
}
