using System.IO;
using System.Text;
using System.Windows.Forms;
using galriTra;
using Xunit;

namespace Client.Tests
{
	public class XMLparserTests
	{
		[Fact]
		public void PastedTableKeepsRowsAfterAnEmptyRow()
		{
			const string xml = "<?xml version=\"1.0\"?><Workbook xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Worksheet><Table ss:ExpandedColumnCount=\"2\" ss:ExpandedRowCount=\"3\">"
				+ "<Row><Cell><Data ss:Type=\"String\">Ivan</Data></Cell><Cell><Data ss:Type=\"Number\">40</Data></Cell></Row>"
				+ "<Row ss:Height=\"15\"/>"
				+ "<Row><Cell><Data ss:Type=\"String\">Anna</Data></Cell></Row>"
				+ "</Table></Worksheet></Workbook>";
			var data = new DataObject();
			data.SetData("XML Spreadsheet", new MemoryStream(Encoding.UTF8.GetBytes(xml)));
			Clipboard.SetDataObject(data);

			object[,] values = (object[,])XMLparser.ParseClipboardFromExcel();
			Assert.Equal("Ivan", values[0, 0]);
			Assert.Equal(40, values[0, 1]);
			Assert.Null(values[1, 0]);
			Assert.Equal("Anna", values[2, 0]);
		}
	}
}
