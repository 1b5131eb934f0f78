/*
 * Contract for a personal view control: callers give it objects, a settings hash, a tab and a view
 * mode, then refresh it, search it or change a user's state by id. The control exposes its
 * selection and a modified flag and raises popup and free-search events.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using lanvaria;

namespace galriTra.Office.Personal {
  public delegate void PopupClickedBtn (object Tag);
  public interface IPersonalViewControl {
    ArrayList Selected { get;  }
    ObjectPersonalItemCollection Objects { get; set; }
    Hashtable ObjectSettingsHash { get; set; }
    void UpdateState(Guid numid, lanvaria.Objects.EUserState nstate);
    EPersonalTab Tab { get; set; }
    EPersonalViewMode View { get; set; }
    void RefreshView();

    /// <summary>
    /// Handlers receive only the Tag object, with no sender.
    /// </summary>
    event PopupClickedBtn OnPopup;
    event MethodInvoker OnSearchFree;
    void Search(string s);

    bool IsModified { get; }
  }
  /// <summary>
  /// Same signature as UpdateState, so that method can be attached to this delegate directly.
  /// </summary>
  public delegate void UpdateVisualStateHandler(Guid numid, lanvaria.Objects.EUserState nstate);
  public delegate void PropertiesClicked_handler(ArrayList objects);


}
