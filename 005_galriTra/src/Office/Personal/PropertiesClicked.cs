/*
 * Declares a callback taking an untyped ArrayList of objects, the same type as
 * IPersonalViewControl.Selected.
 */
using System.Collections;

namespace galriTra.Office.Personal
{
    public delegate void PropertiesClicked_handler(ArrayList objects);
}
