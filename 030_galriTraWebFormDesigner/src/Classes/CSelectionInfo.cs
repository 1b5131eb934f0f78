/*
 * Records what the designer last selected as three enum values: the kind of element, the design
 * area it was picked in, and whether the pick was single or multiple. Context fills them through
 * InitSelection and resets them with Clear. The read-only properties classify this state, grouping
 * element kinds and testing whether a real selection exists in a given area.
 */
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines;

namespace galriTra.WebFormDesigner.Classes
{
	public class CSelectionInfo
	{
		public EWebFormObject m_eElementType = EWebFormObject.Common;
		public EDesignArea m_eSelectedLocation = 0;
        public ESelectType m_eSelectType = ESelectType.Null;


        /// <summary>
        /// Collapses element kinds into groups: the eight standard controls plus WordsControl and
        /// PatternsControl give InputOutput, Panel2 gives itself, and every other kind, Common
        /// included, gives Common.
        /// </summary>
        public EWebFormObject CommonElementType
        {
            get
            {
                switch (m_eElementType)
                {
                    case EWebFormObject.Button:
                    case EWebFormObject.Label:
                    case EWebFormObject.TextBox:
                    case EWebFormObject.ComboBox:
                    case EWebFormObject.ListBox:
                    case EWebFormObject.RadioButton:
                    case EWebFormObject.CheckBox:
                    case EWebFormObject.MultiList:

                    case EWebFormObject.WordsControl:
                    case EWebFormObject.PatternsControl:
                        return EWebFormObject.InputOutput;

                    case EWebFormObject.Panel2:
                        return EWebFormObject.Panel2;

                    default:
                        return EWebFormObject.Common;
                }
            }
        }

        public void InitSelection(EWebFormObject eElementType, EDesignArea eSelectedLocation, ESelectType eSelectType)
		{
			m_eElementType = eElementType;
			m_eSelectedLocation = eSelectedLocation;
			m_eSelectType = eSelectType;
		}

		public void Clear()
		{
			m_eElementType = EWebFormObject.Common;
			m_eSelectedLocation = EDesignArea.Null;
			m_eSelectType = ESelectType.Null;
		}

		public bool IsNull
		{
			get
			{
				// A freshly created instance passes this test, because every field still holds its
				// starting value.
				return m_eElementType == EWebFormObject.Common &&
					m_eSelectedLocation == 0 &&
					m_eSelectType == ESelectType.Null;
			}
		}

		public bool IsPanel
		{
			get
			{
				// An area match alone is not enough: the element kind must differ from the Common
				// default and the select type must not be Null, so this and IsDesigner are false
				// after Clear.
				return m_eSelectedLocation == EDesignArea.Panel &&
                    m_eElementType != EWebFormObject.Common &&
					m_eSelectType != ESelectType.Null;
			}
		}

		public bool IsDesigner
		{
			get
			{
				return m_eSelectedLocation == EDesignArea.Designer &&
					m_eElementType != EWebFormObject.Common &&
					m_eSelectType != ESelectType.Null;
			}
		}
	}
}
