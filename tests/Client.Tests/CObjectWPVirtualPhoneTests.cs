using System;
using System.IO;
using System.Xml;
using galriTra.Admin.Workplaces;
using Xunit;

namespace Client.Tests
{
	/// <summary>The office map's virtual phone: a copy of it is kept in the map's XML.</summary>
	public class CObjectWPVirtualPhoneTests
	{
		[Fact]
		public void CopiedVirtualPhoneIsWrittenToTheMap()
		{
			var phone = new CObjectWPVirtualPhone(1, "Reception", 10, 20, 0);
			phone.StreamLines.Add(Guid.NewGuid());
			var copy = new CObjectWPVirtualPhone();
			phone.CopyTo(ref copy);

			var text = new StringWriter();
			var writer = new XmlTextWriter(text);
			copy.WriteToXml(writer, 1.0);
			writer.Flush();

			Assert.Contains("<StreamLines Quantity=\"0\"", text.ToString());
		}
	}
}
