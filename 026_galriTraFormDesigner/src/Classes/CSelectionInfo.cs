using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

namespace galriTra.FormDesigner.Classes
{
	/// <summary>The designer's last selection: the kind of object, the area it was made in and its mode.</summary>
	public class CSelectionInfo
	{
		public EFormObject m_eControlType = EFormObject.Select;
		public EDesignArea m_eSelectedLocation = EDesignArea.Null;
		public ESelectType m_eSelectType = ESelectType.Null;

		public void InitSelection(EFormObject eControlType, EDesignArea eSelectedLocation, ESelectType eSelectType)
		{
			m_eControlType = eControlType;
			m_eSelectedLocation = eSelectedLocation;
			m_eSelectType = eSelectType;
		}

		public void Clear()
		{
			InitSelection(EFormObject.Select, EDesignArea.Null, ESelectType.Null);
		}
	}
}
