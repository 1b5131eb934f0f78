using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using galriTra.Admin.Workplaces;
using Xunit;

namespace Client.Tests
{
	/// <summary>The office map's XML, written and read back as the map editor does.</summary>
	public class CWPScriptTests
	{
		private static string Write(CWPScript script)
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			script.WriteToXml(writer, "admin");
			writer.Flush();
			return text.ToString();
		}

		private static CWPScript Read(string xml)
		{
			CWPScript script = new CWPScript();
			XmlTextReader reader = new XmlTextReader(new StringReader(xml));
			reader.WhitespaceHandling = WhitespaceHandling.None;
			script.ReadFromXml(reader);
			return script;
		}

		[Fact]
		public void LineWithoutPointsIsReadBackWithTheLineAfterIt()
		{
			CWPScript script = new CWPScript();
			CObjectWPRoom hall = new CObjectWPRoom(1, "Hall", 10, 10, 0);
			CObjectWPRoom office = new CObjectWPRoom(2, "Office", 10, 200, 0);
			CObjectWPRoom store = new CObjectWPRoom(3, "Store", 200, 10, 0);
			script.ObjectList.Add(hall);
			script.ObjectList.Add(office);
			script.ObjectList.Add(store);
			script.LineList.Add(new CRelationLine(ERelationType.rtypeGeneral, hall, office));
			CRelationLine second = new CRelationLine(ERelationType.rtypeGeneral, hall, store);
			second.Title = "Corridor";
			second.Points.Add(new Point(15, 150));
			script.LineList.Add(second);

			CWPScript back = Read(Write(script));

			Assert.Equal(2, back.LineList.Count);
			CRelationLine read = (CRelationLine)back.LineList[1];
			Assert.Equal("Corridor", read.Title);
			Assert.Equal(new Point(15, 150), Assert.Single(read.Points));
		}

		[Fact]
		public void NamesWithNumbersSortByTheNumber()
		{
			System.Collections.ArrayList rooms = new System.Collections.ArrayList()
			{
				new CObjectWPRoom(1, "Room 100", 10, 10, 0), new CObjectWPRoom(2, "Room 19", 10, 10, 0), new CObjectWPRoom(3, "Room 2", 10, 10, 0)
			};
			rooms.Sort();
			Assert.Equal(new[] { "Room 2", "Room 19", "Room 100" }, rooms.Cast<CObjectWP>().Select(r => r.Name));
		}

		[Fact]
		public void ObjectOfAnUnknownKindIsSkippedAndTheNextIsRead()
		{
			CWPScript script = new CWPScript();
			script.ObjectList.Add(new CObjectWPRoom(1, "Hall", 10, 10, 0));
			script.ObjectList.Add(new CObjectWPRoom(2, "Office", 10, 200, 0));
			string xml = Write(script);
			// The first object as a kind this version does not know.
			int at = xml.IndexOf("Type=\"" + (int)EObjectWPType.wptypeRoom + "\"");
			xml = xml.Substring(0, at) + "Type=\"99\"" + xml.Substring(at + ("Type=\"" + (int)EObjectWPType.wptypeRoom + "\"").Length);

			CWPScript back = Read(xml);

			Assert.Equal("Office", ((CObjectWP)Assert.Single(back.ObjectList)).Name);
		}
	}
}
