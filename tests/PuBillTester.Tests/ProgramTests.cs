/*
 * Runs the built console program as a child process against bill templates written into a fresh
 * temporary bin folder, then checks the files it leaves and the text it prints. NewBin stages the
 * program, Bill builds template contents, and Start launches a process with redirected input and
 * output. One test writes bills until Escape is sent; the other checks the messages printed when
 * startup stops.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PuBillTester.Tests
{
    public class ProgramTests
    {
        // Kopira izgrađeni program u svježi <tmp>/bin, kao što ga korisnik pokreće.
        static string NewBin()
        {
            // The extra bin level leaves the temporary parent free for sibling folders such as
            // PU-IN, which the first test reads.
            string strBin = Path.Combine(Directory.CreateTempSubdirectory().FullName, "bin");
            Directory.CreateDirectory(strBin);
            foreach (string strFile in new[] { "PuBillTester.dll", "PuBillTester.runtimeconfig.json" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, strFile), Path.Combine(strBin, strFile));
            }
            return strBin;
        }

        static Process Start(string strFileName, string strArguments)
        {
            var psi = new ProcessStartInfo(strFileName, strArguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            return Process.Start(psi);
        }

        static string Bill(int iTransId, params string[] strData)
        {
            // Header is D100 followed by three right-aligned 20-character fields, so Bill(7) gives
            // D100, nineteen spaces and 7, then SERVIS and LOG padded the same way; each data line
            // gets its own newline.
            return string.Format("D100{0,20}{1,20}{2,20}\n", iTransId, "SERVIS", "LOG") + string.Concat(strData.Select(s => s + "\n"));
        }

        [Fact]
        public async Task WritesNextBillsUntilEscape()
        {
            string strBin = NewBin();
            File.WriteAllText(Path.Combine(strBin, "racun0000000.tst"), Bill(7, "S000 stari"));
            File.WriteAllText(Path.Combine(strBin, "racun0000001.tst"), Bill(41, "S001 stavka jedan", "S002 stavka dva"));

            // The script command runs dotnet under a pseudo-terminal and discards its typescript
            // to /dev/null, so the Escape byte reaches the program through a terminal.
            Process p = Start("script", "-qec \"dotnet " + Path.Combine(strBin, "PuBillTester.dll") + "\" /dev/null");
            // Reading output starts before any input is written, so a full output pipe cannot
            // stall the child.
            var output = p.StandardOutput.ReadToEndAsync();
            p.StandardInput.Write("1\n");
            p.StandardInput.Flush();
            // The wait gives the program time to write at least two bills, which the iBills check
            // below requires.
            await Task.Delay(3500);
            p.StandardInput.Write("\x1b");
            p.StandardInput.Flush();
            Assert.True(p.WaitForExit(30000));
            string strOutput = await output;

            string strNewest = Directory.GetFiles(strBin, "*.tst").OrderBy(f => f).Last();
            // Substring(5) skips racun. Subtracting 1 counts the bills written after racun0000001:
            // a newest file of racun0000003 gives 2, so the expected transaction id is 43.
            int iBills = int.Parse(Path.GetFileNameWithoutExtension(strNewest).Substring(5)) - 1;
            Assert.True(iBills >= 2);
            Assert.Equal(Bill(41 + iBills, "S001 stavka jedan", "S002 stavka dva"), File.ReadAllText(strNewest));
            Assert.False(File.Exists(Path.Combine(strBin, "racun0000001.tst")));
            Assert.True(File.Exists(Path.Combine(strBin, "racun0000000.tst")));
            string strInPath = Path.Combine(Path.GetDirectoryName(strBin), "PU-IN");
            // GetFiles throws if PU-IN is missing, so this also requires the folder to exist.
            Assert.Empty(Directory.GetFiles(strInPath, "*.in"));
            Assert.Contains("Error datum mora biti manji od 01.01.2013 ???", strOutput);
            Assert.Contains("Test finished..", strOutput);

            // Prazan unos vremena: program uzima zadanu vrijednost i piše idući račun.
            string strBinDefault = NewBin();
            File.WriteAllText(Path.Combine(strBinDefault, "racun0000001.tst"), Bill(41, "S001 stavka jedan"));
            Process pDefault = Start("dotnet", Path.Combine(strBinDefault, "PuBillTester.dll"));
            pDefault.StandardInput.Write("\n");
            pDefault.StandardInput.Flush();
            string strLine;
            // Reads until the date error line or end of output. A null line fails the NotNull
            // check below.
            while ((strLine = pDefault.StandardOutput.ReadLine()) != null && !strLine.StartsWith("Error datum")) { }
            pDefault.Kill();
            Assert.NotNull(strLine);
            Assert.Equal(Bill(42, "S001 stavka jedan"), File.ReadAllText(Path.Combine(strBinDefault, "racun0000002.tst")));
        }

        [Fact]
        public void StopsStartWithMessages()
        {
            string StartWith(string strTemplate, int iLines)
            {
                string strBin = NewBin();
                if (strTemplate != null)
                {
                    File.WriteAllText(Path.Combine(strBin, strTemplate), Bill(41, Enumerable.Range(1, iLines).Select(i => "S" + i.ToString("D3")).ToArray()));
                }
                Process p = Start("dotnet", Path.Combine(strBin, "PuBillTester.dll"));
                // Closing input gives the program end of input, so each case must exit on its own
                // within 30 seconds.
                p.StandardInput.Close();
                Assert.True(p.WaitForExit(30000));
                return p.StandardOutput.ReadToEnd();
            }

            Assert.Contains("Nije pronađen ni jedan .tst file", StartWith(null, 0));
            // 201 lines is one over the stated limit of 200.
            Assert.Contains("Maximalan brohj redova u fileu je 200.", StartWith("racun0000001.tst", 201));
            // The name without its extension has 7 characters, one under the 8 the message names.
            Assert.Contains("Filename mora imati minimalnu dužinu 8 znakova .tst file", StartWith("0000001.tst", 1));
        }
    }
}
