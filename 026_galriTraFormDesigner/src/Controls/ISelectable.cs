/*
 * Defines a contract for items exposing readable and writable selected and locked flags.
 */
using System;

namespace galriTra.FormDesigner.Controls {
    public interface ISelectable {
        Boolean Selected {
            get;
            set;
        }
        Boolean Locked {
            get;
            set;
        }
    }
}
