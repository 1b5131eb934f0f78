using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace FaxHelperXps.Tests
{
    /// <summary>Runs bin/FaxHelperXps.exe as the README does, with the printer and GDI+ stand-ins.</summary>
    public class FaxHelperTests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "faxhelper-" + Guid.NewGuid().ToString("N"));

        public FaxHelperTests() { Directory.CreateDirectory(m_dir); }

        public void Dispose() { try { Directory.Delete(m_dir, true); } catch (IOException) { } }

        static string Bin()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "lanvaria.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "bin");
        }

        static int Run(params string[] args)
        {
            string bin = Bin();
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "FaxHelperXps.exe") + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["HOME"] = Path.Combine(bin, "faxhome");
            psi.EnvironmentVariables["LD_LIBRARY_PATH"] = bin;
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        string Image(string name, int width, int height, ImageFormat format)
        {
            string path = Path.Combine(m_dir, name);
            using (var bmp = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.FillEllipse(Brushes.DarkBlue, width / 4, height / 4, width / 2, height / 2);
                }
                bmp.Save(path, format);
            }
            return path;
        }

        [Fact]
        public void TwoImagesBecomeOneBlackAndWhiteTwoPageTiffAtTheGivenResolution()
        {
            string output = Path.Combine(m_dir, "fax.tif");
            int rc = Run("-i", Image("one.png", 400, 300, ImageFormat.Png), Image("two.jpg", 600, 800, ImageFormat.Jpeg),
                "-o", output, "-workdir", Path.Combine(m_dir, "work"), "-dpix", "200", "-dpiy", "100");

            Assert.Equal(0, rc);
            using (var tiff = System.Drawing.Image.FromFile(output))
            {
                Assert.Equal(2, tiff.GetFrameCount(FrameDimension.Page));
                for (int page = 0; page < 2; page++)
                {
                    tiff.SelectActiveFrame(FrameDimension.Page, page);
                    var bmp = (Bitmap)tiff;
                    // Fax width; A4 height at 100 dpi down and 200 across is ceil(1728 * 297 / 210 / 2).
                    Assert.Equal(1728, bmp.Width);
                    Assert.Equal(1222, bmp.Height);
                    Assert.Equal(200f, bmp.HorizontalResolution);
                    Assert.Equal(100f, bmp.VerticalResolution);
                    int black = 0;
                    for (int y = 0; y < bmp.Height; y += 8)
                        for (int x = 0; x < bmp.Width; x += 8)
                        {
                            Color c = bmp.GetPixel(x, y);
                            Assert.True(c.R == c.G && c.G == c.B && (c.R == 0 || c.R == 255), "not black and white: " + c);
                            if (c.R == 0) black++;
                        }
                    Assert.True(black > 0, "page " + page + " is blank");
                }
            }
            Assert.Empty(Directory.GetFiles(Path.Combine(m_dir, "work")));
        }

        [Fact]
        public void ImageWithUpperCaseExtensionIsFaxed()
        {
            string output = Path.Combine(m_dir, "fax.tif");
            int rc = Run("-i", Image("scan.JPG", 400, 300, ImageFormat.Jpeg), "-o", output, "-workdir", Path.Combine(m_dir, "work"));

            Assert.Equal(0, rc);
            using (var tiff = System.Drawing.Image.FromFile(output))
                Assert.Equal(1, tiff.GetFrameCount(FrameDimension.Page));
        }

        [Fact]
        public void LogFileIsWritten()
        {
            string logdir = Path.Combine(m_dir, "log");
            Run("-i", Image("one.gif", 200, 200, ImageFormat.Gif), "-o", Path.Combine(m_dir, "fax.tif"), "-logdir", logdir);

            string log = File.ReadAllText(Path.Combine(logdir, "faxhlp_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Contains("Input files count: 1", log);
            Assert.Contains("Task.BitmapsToTiff -- flushing tiff...", log);
            Assert.Contains("End log", log);
        }

        [Fact]
        public void BadArgumentsReturnOne()
        {
            Assert.Equal(1, Run("-o", Path.Combine(m_dir, "fax.tif")));
        }

        [Fact]
        public void MissingInputFileReturnsOneAndWritesNothing()
        {
            string output = Path.Combine(m_dir, "fax.tif");
            string logdir = Path.Combine(m_dir, "log");
            Assert.Equal(1, Run("-i", Path.Combine(m_dir, "missing.png"), "-o", output, "-logdir", logdir));
            Assert.False(File.Exists(output));
            Assert.False(Directory.Exists(logdir));
        }
    }
}
