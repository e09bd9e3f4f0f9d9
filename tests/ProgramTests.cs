/*
 * Black-box tests for the console program. Each test copies the built exe into its own temporary
 * folder, writes a config and optionally a patterns.xml there, and runs it under mono. They then
 * compare exit code, standard output and standard error. The expected text pins down how settings
 * default and combine, how size forms become points, and how load errors are reported.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PDFin1.Tests
{
    // Runs the built PDFin1.exe under mono, with its data folder and config in a temporary folder.
    public class ProgramTests : IDisposable
    {
        static readonly string ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFin1.exe");

        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets a fresh folder name.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "PDFin1.Tests." + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Recursive delete removes the exe copy, its config and the data tree together.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        // Runs a copy of the exe with the given patterns.xml (none when null) and config (the shipped one when null).
        (int code, string output, string error) Run(string patternsXml, string config = null, string culture = "C.UTF-8")
        {
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "PDFin1.exe");
            // A private copy gives each run its own exe.config next to it.
            File.Copy(ExePath, exe);
            File.WriteAllText(exe + ".config", config ?? File.ReadAllText(ExePath + ".config"));
            if (patternsXml != null)
            {
                // The test expects the program to find patterns.xml in PDFin1/PDFin1 under the
                // XDG_DATA_HOME folder set below.
                string dataDir = Directory.CreateDirectory(Path.Combine(dir, "data", "PDFin1", "PDFin1")).FullName;
                File.WriteAllText(Path.Combine(dataDir, "patterns.xml"), patternsXml);
            }
            var info = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(dir, "data");
            info.EnvironmentVariables["LC_ALL"] = culture;
            using (Process process = Process.Start(info))
            {
                // Standard error is drained in the background while standard output is read, so
                // neither pipe can fill and block the child.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Carriage returns are stripped so the expected text can use bare \n.
                return (process.ExitCode, output.Replace("\r", ""), error.Result);
            }
        }

        /// <summary>
        /// Page 600 wide and 800 high: x 72 stays 72, y h25% gives 200, x1 w50% gives 300, y1
        /// H12.5% gives 100, a bare 50% as x2 gives 300 like w50%, and y2 h50% gives 400.
        /// </summary>
        static readonly string SizeForms =
            "<Patterns><patternList><Pattern><name>p</name><width>600</width><height>800</height>" +
            "<pageInfoList><PageInfo><x>72</x><y>h25%</y></PageInfo></pageInfoList>" +
            "<lineInfoList><LineInfo><lineList><Line>" +
            "<x1>w50%</x1><y1>H12.5%</y1><x2>50%</x2><y2>h50%</y2>" +
            "</Line></lineList></LineInfo></lineInfoList></Pattern></patternList></Patterns>";

        static string Config(string settings) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" + settings + "</appSettings></configuration>";

        [Fact]
        public void StartPrintsShippedSettingsAndPattern()
        {
            var (code, output, _) = Run(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "patterns.xml")));
            Assert.Equal(0, code);
            // Default suffix is _out and the default folder is empty.
            Assert.Equal("output suffix: _out\noutput folder: \nauto end: False\nsilent mode: False\n" +
                "pattern: 2in1\n  page: 0, 0\n  page: 421, 0\n  line: 421, 72, 421, 148.75\n", output);
        }

        // A comma-decimal culture must not change how "12.5" in the file is read.
        [Theory]
        [InlineData("C.UTF-8")]
        [InlineData("de_DE.UTF-8")]
        public void LoadingTurnsEachSizeFormIntoPoints(string culture)
        {
            var (code, output, _) = Run(SizeForms, null, culture);
            Assert.Equal(0, code);
            Assert.Contains("pattern: p\n  page: 72, 200\n  line: 300, 100, 300, 400\n", output);
        }

        /// <summary>
        /// No file gives a missing-file error, a DTD is rejected as an XML error, and "w5x%" fails
        /// number parsing.
        /// </summary>
        [Theory]
        [InlineData(null, "Could not find file")]
        [InlineData("<!DOCTYPE Patterns [<!ENTITY e \"x\">]><Patterns/>", "error in XML document")]
        [InlineData("<Patterns><patternList><Pattern><pageInfoList><PageInfo><x>w5x%</x><y>0</y></PageInfo></pageInfoList></Pattern></patternList></Patterns>", "not in a correct format")]
        public void LoadingErrorsEndWithExitCodeOneAndTheMessage(string patternsXml, string message)
        {
            var (code, output, error) = Run(patternsXml);
            Assert.Equal(1, code);
            Assert.Contains(message, error);
            // Main returns before the listing, so no pattern line appears.
            Assert.DoesNotContain("pattern:", output);
        }

        [Fact]
        public void SettingsAreReadFromTheConfig()
        {
            var (_, output, _) = Run(null, Config(
                "<add key=\"output_suffix\" value=\"_2up\" /><add key=\"output_folder\" value=\"done\" />" +
                "<add key=\"auto_end\" value=\"ON\" /><add key=\"silent_mode\" value=\"yes\" />"));
            // "ON" turns auto end on, but "yes" leaves silent mode off.
            Assert.StartsWith("output suffix: _2up\noutput folder: done\nauto end: True\nsilent mode: False\n", output);
        }

        [Fact]
        public void SilentModeTurnsAutoEndOnAndMissingKeysKeepDefaults()
        {
            var (_, output, _) = Run(null, Config(
                "<add key=\"auto_end\" value=\"off\" /><add key=\"silent_mode\" value=\"On\" />"));
            // Silent mode forces auto end on even when auto_end says off; suffix and folder keep
            // their defaults when their keys are missing.
            Assert.StartsWith("output suffix: _out\noutput folder: \nauto end: True\nsilent mode: True\n", output);
        }
    }
}
