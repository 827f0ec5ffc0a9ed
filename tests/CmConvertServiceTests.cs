/*
 * Runs TIF and PDF conversions into a temporary directory and checks three things: the returned
 * code, each page's size as read back from tiffinfo or pdfinfo, and the progress pairs the
 * callback received. The tests also cover cancelling from inside the callback, later runs not
 * reusing earlier images, the effect of compression level on PDF size, null callbacks, non-ASCII
 * paths and an undefined compression value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CmConvertService.Enum;
using Xunit;

namespace CmConvertService.Tests
{
    /// <summary>
    /// Runs the jobs on the stand-in in stubs/ and reads the output with tiffinfo and pdfinfo.
    /// </summary>
    public class CmConvertServiceTests
    {
        private const int Cancelled = 4;
        private readonly ICmConvertService service = new CmConvertService.lmpl.CmConvertService();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory and
        /// reused names like a.ppm don't collide.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Holds (page, pageCount) pairs in the order the service reports them.
        /// </summary>
        private readonly List<(int, int)> progress = new List<(int, int)>();

        private void Progress(int page, int pageCount) => progress.Add((page, pageCount));

        /// <summary>
        /// Writes a PPM image of noise, which JPEG can't compress away, and returns its path.
        /// </summary>
        private string Image(string name, int width, int height)
        {
            var pixels = new byte[width * height * 3];
            // Seeding with the width makes the bytes repeatable, so an image of the same width is
            // rebuilt identically.
            new Random(width).NextBytes(pixels);
            // Binary PPM: a header with width, height and max value 255, then 3 bytes per pixel,
            // e.g. 40x30 gives 3600 bytes.
            File.WriteAllBytes(Output(name), Encoding.ASCII.GetBytes($"P6 {width} {height} 255\n").Concat(pixels).ToArray());
            return Output(name);
        }

        private string Output(string name) => Path.Combine(dir, name);

        private string[] Two() => new[] { Image("a.ppm", 40, 30), Image("b.ppm", 20, 50) };

        private int Convert(string name, params string[] images) => name.EndsWith(".tif")
            ? service.ConvertToTif(images.ToList(), Output(name), Progress)
            : service.ConvertToPdf(images.ToList(), Output(name), ImageCompressionEnum.Standard, Progress);

        /// <summary>
        /// Each page's size in the output file, as "widthxheight".
        /// </summary>
        private static List<string> Pages(string path)
        {
            bool tif = path.EndsWith(".tif");
            // With -l 99, pdfinfo prints a size line for each page up to 99; tiffinfo prints every
            // image directory by default.
            var start = new ProcessStartInfo(tif ? "tiffinfo" : "pdfinfo", tif ? new[] { path } : new[] { path, "-l", "99" });
            start.RedirectStandardOutput = true;
            string text = Process.Start(start).StandardOutput.ReadToEnd();
            // Both patterns capture width then height, so either tool yields strings such as
            // "40x30" in page order.
            string pattern = tif ? @"Width: (\d+) Image Length: (\d+)" : @"size: +(\d+) x (\d+)";
            return Regex.Matches(text, pattern).Select(m => $"{m.Groups[1]}x{m.Groups[2]}").ToList();
        }

        [Theory]
        [InlineData("out.tif")]
        [InlineData("out.pdf")]
        public void Convert_WritesAPagePerImageAtItsSize_AndReportsProgress(string name)
        {
            Assert.Equal(0, Convert(name, Two()));
            Assert.Equal(new[] { "40x30", "20x50" }, Pages(Output(name)));
            // Progress comes once per page, counting from 1, with the total page count.
            Assert.Equal(new[] { (1, 2), (2, 2) }, progress);
        }

        [Fact]
        public void CancelConvert_FromTheProgressCallback_StopsTheConversion()
        {
            int result = service.ConvertToTif(Two().ToList(), Output("out.tif"), (page, pageCount) =>
            {
                Progress(page, pageCount);
                // Cancelling after the first page is expected to stop before the second callback
                // and leave no output file.
                service.CancelConvert();
            });
            Assert.Equal(Cancelled, result);
            Assert.Equal(new[] { (1, 2) }, progress);
            Assert.False(File.Exists(Output("out.tif")));
        }

        [Theory]
        [InlineData("out.tif")]
        [InlineData("out.pdf")]
        public void EachConversion_ClearsItsOwnList(string name)
        {
            Assert.Equal(0, Convert(name, Two()));
            // The single-page result shows that images queued by the first call don't carry over
            // into the second.
            Assert.Equal(0, Convert(name, Image("c.ppm", 10, 10)));
            Assert.Equal(new[] { "10x10" }, Pages(Output(name)));
        }

        [Fact]
        public void ConvertToPdf_LowerCompressionGivesALargerFile()
        {
            var sizes = new[] { ImageCompressionEnum.Low, ImageCompressionEnum.Standard, ImageCompressionEnum.High }
                .Select(compression =>
                {
                    // The same seed rebuilds an identical image and the output is overwritten, so
                    // compression is the only difference between runs.
                    service.ConvertToPdf(new List<string> { Image("a.ppm", 64, 64) }, Output("out.pdf"), compression, Progress);
                    return new FileInfo(Output("out.pdf")).Length;
                }).ToList();
            Assert.True(sizes[0] > sizes[1] && sizes[1] > sizes[2], string.Join(" ", sizes));
        }

        [Fact]
        public void NullCallback_KeepsTheEarlierOneRegistered()
        {
            ConvertProcessCallBack.ProgressCallBack callBack = Progress;
            service.ConvertToTif(new List<string> { Image("a.ppm", 40, 30) }, Output("first.tif"), callBack);
            // The earlier delegate is expected to keep receiving progress, giving (1,1) from the
            // first run and then (1,2), (2,2).
            Assert.Equal(0, service.ConvertToTif(Two().ToList(), Output("second.tif"), null));
            Assert.Equal(new[] { (1, 1), (1, 2), (2, 2) }, progress);
            // Keeps the delegate reachable until after the second conversion, during which it is
            // still expected to be called.
            GC.KeepAlive(callBack);
        }

        [Fact]
        public void NonAsciiPaths_Convert()
        {
            Assert.Equal(0, Convert("输出 é.tif", Image("图像 é.ppm", 40, 30)));
            Assert.Equal(new[] { "40x30" }, Pages(Output("输出 é.tif")));
        }

        [Fact]
        public void UndefinedCompression_Throws_AndLeavesThePdfListEmpty()
        {
            // 9 is not a defined member of the enum, so the call is expected to throw before
            // converting anything.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.ConvertToPdf(
                new List<string> { Image("a.ppm", 40, 30) }, Output("bad.pdf"), (ImageCompressionEnum)9, Progress));
            // A one-page result here shows that the rejected image was not left queued for the
            // next PDF.
            Assert.Equal(0, Convert("out.pdf", Image("b.ppm", 20, 50)));
            Assert.Equal(new[] { "20x50" }, Pages(Output("out.pdf")));
        }
    }
}
