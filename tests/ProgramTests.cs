/*
 * End-to-end tests that run the built converter as its own process and check both its console text
 * and the converted file it writes beside the input. Run also asserts the exit banner and a zero
 * exit code, so every test checks those. TempFolder gives each test a separate directory, so one
 * test's output never meets another's.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace PrineLin.Tests
{
    public class ProgramTests
    {
        // The program waits for a key before it exits, so it is run as a user runs it: in a
        // pseudo-terminal made by script, with "x" written to it as the key. Each argument is
        // quoted for the shell that script starts.
        private static string Run(params string[] arguments)
        {
            string program = Path.Combine(AppContext.BaseDirectory, "PrineLin.dll");
            ProcessStartInfo info = new ProcessStartInfo("script");
            info.ArgumentList.Add("-qec");
            // For script, -q hides its own messages, -e returns the command's exit code and -c
            // hands the single string to a shell; /dev/null takes the typescript so no log file is
            // left.
            info.ArgumentList.Add("dotnet '" + program + "' " + string.Join(" ", arguments.Select(argument => "'" + argument + "'")));
            info.ArgumentList.Add("/dev/null");
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // The key is flushed before reading, since ReadToEnd returns only after the
                // program reads it and exits.
                process.StandardInput.Write("x");
                process.StandardInput.Flush();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                Assert.Contains("Press any key to exit.", output);
                // The pseudo-terminal turns each newline into "\r\n", so that ending is expected
                // even on Unix.
                Assert.EndsWith("Exiting. . . \r\n", output);
                return output;
            }
        }

        private static string TempFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void NoArgumentPrintsHelp()
        {
            string output = Run();
            Assert.Contains("Converts any grounds and objects", output);
            Assert.Contains("CX: Center X", output);
            Assert.Contains("CY: Center Y", output);
            Assert.Contains("D: Distance", output);
            Assert.Contains("R: Rotation", output);
        }

        [Fact]
        public void ConvertsPolarGroundsAndObjects()
        {
            string folder = TempFolder();
            string map = Path.Combine(folder, "map.xml");
            File.WriteAllText(map,
                "<C><Z><S>" +
                "<S L=\"10\" CX=\"100\" CY=\"100\" D=\"50\" R=\"0\" />" +
                "<S CX=\"100\" CY=\"100\" D=\"50\" R=\"90\" T=\"1\" />" +
                "<S X=\"5\" Y=\"6\" L=\"20\" />" +
                "<S CX=\"1\" CY=\"2\" D=\"3\" L=\"30\" />" +
                "</S><O>" +
                "<O C=\"11\" CX=\"0\" CY=\"0\" D=\"10\" R=\"45\" />" +
                "</O></Z></C>");

            string output = Run(map);

            Assert.Contains("Done Converting.", output);
            XmlDocument converted = new XmlDocument();
            converted.Load(Path.Combine(folder, "map.conv.xml"));
            XmlNodeList grounds = converted.SelectNodes("/C/Z/S/S");
            // R=0 points up: centre (100,100) and distance 50 give X=100 and Y=100-50=50. CX, CY,
            // D and R are dropped, and the other attributes follow X and Y.
            Assert.Equal("<S X=\"100\" Y=\"50\" L=\"10\" />", grounds[0].OuterXml);
            // R=90 points right: X=100+50=150, and Y stays 100.
            Assert.Equal("<S X=\"150\" Y=\"100\" T=\"1\" />", grounds[1].OuterXml);
            Assert.Equal("<S X=\"5\" Y=\"6\" L=\"20\" />", grounds[2].OuterXml);
            // With no R, the element is left as written.
            Assert.Equal("<S CX=\"1\" CY=\"2\" D=\"3\" L=\"30\" />", grounds[3].OuterXml);
            // R=45 and D=10 from the origin give 10·sin45 ≈ 7.07, so X=7.07 and Y=-7.07, to two
            // decimals.
            Assert.Equal("<O X=\"7.07\" Y=\"-7.07\" C=\"11\" />", converted.SelectSingleNode("/C/Z/O/O").OuterXml);
        }

        [Fact]
        public void ErrorsPrintErrorAndWriteNothing()
        {
            string folder = TempFolder();
            string map = Path.Combine(folder, "map.xml");
            string broken = Path.Combine(folder, "broken.xml");
            File.WriteAllText(map, "<C><Z><S><S CX=\"1\" CY=\"2\" D=\"x\" R=\"4\" /></S></Z></C>");
            File.WriteAllText(broken, "<C><Z><S CX=\"1\" CY=\"2\" D=\"3\" R=\"4\"></Z>");

            // The failing runs are two arguments, a non-numeric D, a missing file and unclosed
            // XML. Each must still exit normally.
            Assert.Contains("An error occurred.", Run(map, map));
            Assert.Contains("An error occurred.", Run(map));
            Assert.Contains("An error occurred.", Run(Path.Combine(folder, "missing.xml")));
            Assert.Contains("An error occurred.", Run(broken));
            // No failed run may leave a converted file behind.
            Assert.Empty(Directory.GetFiles(folder, "*.conv.xml"));
        }
    }
}
