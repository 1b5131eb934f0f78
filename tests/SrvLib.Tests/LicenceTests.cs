using System;
using System.IO;
using lanvaria.Objects;
using Xunit;

namespace SrvLib.Tests
{
	/// <summary>
	/// No licence key is made: the files fed here are ones the licence reader must refuse.
	/// </summary>
	public class LicenceTests
	{
		private static ELRes Load(byte[] content)
		{
			string path = Path.Combine(Path.GetTempPath(), "srvlib-" + Guid.NewGuid().ToString("N") + ".lic");
			File.WriteAllBytes(path, content);
			try
			{
				return new LXmlFile().LoadFromFile(path, "code", "0123456789abcdef0123456789abcdef");
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void MissingOrForgedLicenceIsRefused()
		{
			Assert.Equal(ELRes.FileNotExists, new LXmlFile().LoadFromFile(Path.Combine(Path.GetTempPath(), "no-such-licence.lic"), "", ""));

			// A file without the licence header.
			Assert.Equal(ELRes.WrongHeader, Load(System.Text.Encoding.UTF8.GetBytes(Convert.ToBase64String(new byte[256]))));

			// The licence header with a made-up signature.
			byte[] forged = new byte[512];
			BitConverter.GetBytes(0x2FA6F91F).CopyTo(forged, 0);
			BitConverter.GetBytes(0x611584AD).CopyTo(forged, 4);
			BitConverter.GetBytes(0x7166BCBA).CopyTo(forged, 8);
			for (int i = 16; i < forged.Length; i++) forged[i] = (byte)i;
			Assert.Equal(ELRes.WrongSign1, Load(System.Text.Encoding.UTF8.GetBytes(Convert.ToBase64String(forged))));

			// Not even Base64.
			Assert.Equal(ELRes.ExceptionLoad, Load(new byte[] { 0xFF, 0x00, 0x13 }));
		}

		[Fact]
		public void PeriodicalLicenceEndsAfterItsStopDay()
		{
			LLicense lic = new LLicense { TypeId = 1 };
			lic.LicenseParams.Periodical = true;
			lic.LicenseParams.PeriodStart = new DateTime(2026, 1, 1);
			lic.LicenseParams.PeriodStop = new DateTime(2026, 5, 31, 15, 0, 0);

			Assert.True(ProductUtil.CheckPeriodicalLicenseIsOutOfDate(lic, new DateTime(2025, 12, 31)));
			Assert.False(ProductUtil.CheckPeriodicalLicenseIsOutOfDate(lic, new DateTime(2026, 5, 31, 23, 59, 0)));
			Assert.True(ProductUtil.CheckPeriodicalLicenseIsOutOfDate(lic, new DateTime(2026, 6, 1)));

			// Update licences are not measured by their period.
			lic.TypeId = 114;
			Assert.False(ProductUtil.CheckPeriodicalLicenseIsOutOfDate(lic, new DateTime(2030, 1, 1)));
		}
	}
}
