using System;

namespace galriTra.Controls
{
	/// <summary>OGrid2's ShownEditor: the editor just opened over the focused cell.</summary>
	public class ShownEditorEventArgs : EventArgs
	{
		public ShownEditorEventArgs(IRepositoryItem editor)
		{
			Editor = editor;
		}

		public IRepositoryItem Editor { get; private set; }
	}
}
