using System.Diagnostics;
using System.Runtime.CompilerServices;
using BribeRio.Pdf.Engine;

namespace BribeRio.Tests.PdfEngine;

/// <summary>Runs the independent PDF tools (qpdf, poppler-utils) on written files.</summary>
internal static class PdfTools
{
    internal const string DejaVuFolder = "/usr/share/fonts/truetype/dejavu";
    internal const string UrwFolder = "/usr/share/fonts/opentype/urw-base35";
    internal static readonly PdfFont DejaVu = PdfFont.FromFile(Path.Combine(DejaVuFolder, "DejaVuSans.ttf"));

    /// <summary>
    /// PdfSystemFonts scans the Windows font folders only. Before any test runs, WINDIR points at
    /// a folder whose Fonts holds links to the Debian fonts, so lookups by family find them here.
    /// </summary>
    [ModuleInitializer]
    internal static void LinkFonts()
    {
        // One folder per test run, so runs side by side never race for the same links.
        string windows = Path.Combine(Path.GetTempPath(), $"briberio-windir-{Environment.ProcessId}");
        string fonts = Path.Combine(windows, "Fonts");
        Directory.CreateDirectory(fonts);
        foreach (string file in new[] { DejaVuFolder, UrwFolder }.Where(Directory.Exists).SelectMany(Directory.EnumerateFiles))
        {
            string link = Path.Combine(fonts, Path.GetFileName(file));
            File.Delete(link);
            File.CreateSymbolicLink(link, file);
        }
        Environment.SetEnvironmentVariable("WINDIR", windows);
    }

    /// <summary>qpdf --check; throws unless the file passes without warnings.</summary>
    internal static string Check(byte[] pdf, string? password = null) =>
        Run(pdf, "qpdf", file => ["--check", .. password is null ? Array.Empty<string>() : [$"--password={password}"], file]);

    internal static string Text(byte[] pdf, string? password = null) =>
        Run(pdf, "pdftotext", file => [.. password is null ? Array.Empty<string>() : ["-upw", password], "-layout", file, "-"]);

    /// <summary>Renders one page with pdftoppm at the given resolution and reads the PPM it writes.</summary>
    internal static Picture Render(byte[] pdf, int page = 1, int dpi = 72)
    {
        byte[] ppm = Rasterize(pdf, page, dpi, "ppm");
        // Header: "P6\n<width> <height>\n255\n", then RGB triples.
        string[] header = System.Text.Encoding.ASCII.GetString(ppm, 0, 40).Split((char[])[' ', '\n'], 5);
        int width = int.Parse(header[1]), height = int.Parse(header[2]);
        return new Picture(width, height, ppm[^(width * height * 3)..]);
    }

    /// <summary>The page as a "ppm" or "jpeg" file from pdftoppm.</summary>
    internal static byte[] Rasterize(byte[] pdf, int page, int dpi, string format)
    {
        string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Run(pdf, "pdftoppm", file => [.. format == "jpeg" ? ["-jpeg"] : Array.Empty<string>(), "-r", dpi.ToString(), "-f", page.ToString(), "-l", page.ToString(), "-singlefile", file, output]);
        string written = output + (format == "jpeg" ? ".jpg" : ".ppm");
        byte[] bytes = File.ReadAllBytes(written);
        File.Delete(written);
        return bytes;
    }

    internal static string Run(byte[] pdf, string tool, Func<string, string[]> arguments)
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
        File.WriteAllBytes(file, pdf);
        try
        {
            ProcessStartInfo start = new(tool) { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in arguments(file)) start.ArgumentList.Add(argument);
            using Process process = Process.Start(start)!;
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0 || error.Result.Length > 0)
                throw new InvalidOperationException($"{tool} failed ({process.ExitCode}): {error.Result}{output}");
            return output;
        }
        finally
        {
            File.Delete(file);
        }
    }
}

internal sealed record Picture(int Width, int Height, byte[] Rgb)
{
    /// <summary>The pixel at a point given in PDF points from the top left (72 dpi).</summary>
    internal (int R, int G, int B) At(double x, double y, int dpi = 72)
    {
        int index = ((int)(y * dpi / 72) * Width + (int)(x * dpi / 72)) * 3;
        return (Rgb[index], Rgb[index + 1], Rgb[index + 2]);
    }

    /// <summary>Whether any pixel between two heights (points, 72 dpi) is dark, as drawn text is.</summary>
    internal bool HasInk(double top, double bottom) =>
        Enumerable.Range((int)top, (int)(bottom - top)).Any(y => Enumerable.Range(0, Width).Any(x => At(x, y) is var (r, g, b) && r + g + b < 300));
}
