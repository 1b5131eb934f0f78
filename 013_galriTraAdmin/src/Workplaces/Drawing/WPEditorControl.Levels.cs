/*
 * Handles the drawing editor's level commands: deleting the current level, and moving the selected
 * objects to another level. Both change the shared script's Levels, ObjectList and LineList, and
 * the per-level lists m_LevelObjectList and m_LevelLineList. The delete handler also keeps the
 * cbLevel combo box in step. Level 0 is never dropped from Levels; deleting it clears and renames
 * it instead.
 */
using System;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra.Admin.Workplaces;
using galriTra.Controls;
using galriTra.Admin.Workplaces.Drawing;

namespace galriTra.Admin.Workplaces.Drawing
{
public partial class WPEditorControl : UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
{

	private void miLevelDelete_Click(object sender, System.EventArgs e)
	{
		string msg = "Удалить слой?";
		msg = Lang.Get("cli.modules.admin.map.deletelevel", msg);
		if (lanvariaMB.ShowQuestion(msg) != DialogResult.Yes)
		{
			return;
		}
		int level = m_CurrentLevel;
		// Level 0 stays in Levels and in the combo box. It gets its default name back, and any
		// server objects on it are kept.
		if (level == 0)
		{
			string newstring = Lang.Get("cli.modules.admin.map.level0", "Основной слой");
			m_Script.Levels[level] = newstring;
			for (int i = 0; i < m_Script.ObjectList.Count; i++)
			{
				CObjectWP obj = m_Script.ObjectList[i] as CObjectWP;
				if (obj.Type != EObjectWPType.wptypeServer && obj.Level == level)
				{
					m_Script.ObjectList.RemoveAt(i);
					// Step the index back after RemoveAt, so the element shifted into slot i is
					// still checked.
					i--;
				}
			}
			// Lines held in m_LevelLineList are taken out of the script's LineList, and
			// m_LevelLineList itself is left as it is.
			for (int i = 0; i < m_LevelLineList.Count; i++)
			{
				CRelationLine line = m_LevelLineList[i] as CRelationLine;
				m_Script.LineList.Remove(line);
			}
			CObjectString grid = new CObjectString(level, newstring);
			// The combo entry is found with IndexOf on a new CObjectString for the same level,
			// then replaced so it shows the reset name.
			int index = cbLevel.Properties.Items.IndexOf(grid);
			cbLevel.Properties.Items[index] = grid;
			cbLevel.SelectedItem = grid;
			CurrentLevel = level;
		}
		else
		{
			// On any other level, every object on that level is removed, server objects included.
			for (int i = 0; i < m_Script.ObjectList.Count; i++)
			{
				CObjectWP obj = m_Script.ObjectList[i] as CObjectWP;
				if (obj.Level == level)
				{
					m_Script.ObjectList.RemoveAt(i);
					i--;
				}
			}
			for (int i = 0; i < m_LevelLineList.Count; i++)
			{
				CRelationLine line = m_LevelLineList[i] as CRelationLine;
				m_Script.LineList.Remove(line);
			}
			CurrentLevel = 0;
			m_Script.Levels.Remove(level);
			CObjectString grid = new CObjectString(level, "");
			int index = cbLevel.Properties.Items.IndexOf(grid);
			cbLevel.Properties.Items.RemoveAt(index);
		}
	}

	private static ObjectPanelForm ObjectForm = null;

	private static string m_LangPref = "cli.modules.admin.map.";

	private void miLevelDyn_Click(object sender, EventArgs e)
	{
		MenuItem mi = sender as MenuItem;
		// The clicked menu item's Index is mapped to the target level through m_HashMiIndex.
		int NewLevel = (int) m_HashMiIndex[mi.Index];

		for (int i = 0; i < SelectedObjects.Count; i++)
		{
			CObjectWP obj = SelectedObjects[i] as CObjectWP;
			if (obj.Type != EObjectWPType.wptypeServer)
			{
				// Only objects on the current level move, and server objects never change level.
				if (obj.Level == m_CurrentLevel)
					obj.Level = NewLevel;
			}
		}
		for (int i = 0; i < SelectedObjects.Count; i++)
		{
			CObjectWP obj = SelectedObjects[i] as CObjectWP;
			if (obj.Type != EObjectWPType.wptypeServer)
			{
				m_LevelObjectList.Remove(obj);
				RelationLineItemCollection lines = ObjectLineHash[obj.Id] as RelationLineItemCollection;
				if (lines != null)
				{
					// Walks backwards, so no line is skipped if OperationDeleteLine shrinks this
					// collection. Example: a moved object now on level 2 that is linked to a
					// non-server object on level 0 loses the line. If the other end is a server
					// object, the line stays and is only dropped from m_LevelLineList.
					for (int l = lines.Count-1; l >= 0; l--)
					{
						CRelationLine line = lines[l];
						CObjectWP obj2 = null;
						if (line.Object1 != obj)
						{
							obj2 = line.Object1;
						}
						else
						{
							obj2 = line.Object2;
						}
						if (obj.Level != obj2.Level && obj2.Type != EObjectWPType.wptypeServer)
						{
							OperationDeleteLine(line);
						}
						else
						{
							m_LevelLineList.Remove(line);
						}
					}
				}
			}
		}
		UnselectObjects(true);
	}
}
}
