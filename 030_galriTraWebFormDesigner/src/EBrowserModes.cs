/*
 * Names the browser and source display modes; Sources aliases bmSource.
 */
using System.Windows.Forms;

namespace galriTra.WebFormDesigner
{
  public enum EBrowserModes { bmBrowser, bmSource, Sources = bmSource };
}
