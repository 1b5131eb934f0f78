/*
 * Tab and view-mode choices for the personal view, each with None as -1 so real values start at 0.
 */
using System.Windows.Forms;

namespace galriTra.Office.Personal {
  public enum EPersonalTab {
    None=-1,
    Organization=0,
    MyList=1,
    Departments=2
  }
  public enum EPersonalViewMode {
    None=-1,
    Icons=0,
    Free=1,
    Departments=2,
    List=3,
    Table=4
  }  
}
