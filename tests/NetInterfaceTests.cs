/*
 * Drives each job through the same Function, InputParameter and StartFunction steps the host uses,
 * then checks the status and ReturnResult. xUnit builds a new instance for every test, so each
 * test starts with its own NetInterface and its own temp folder. Within a test, the handlers keep
 * state between calls. Several tests check that a failing call leaves the previous ReturnResult in
 * place.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Remoting;
using Xunit;

namespace LanriVo.NetInterface.Tests
{
    /// <summary>
    /// The jobs through StartFunction, as the host calls them. FtpLoad, SmtpMail and
    /// InstalledPrinters need the servers that tests/run starts on loopback.
    /// </summary>
    public class NetInterfaceTests
    {
        private readonly NetInterface net = new NetInterface();
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public NetInterfaceTests()
        {
            Directory.CreateDirectory(dir);
        }

        private int Run(string function, string input)
        {
            net.Function = function;
            net.InputParameter = input;
            return net.StartFunction();
        }

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Modulus_GivesTwoDigitsOrFel()
        {
            Run("Modulus", "96");
            Assert.Equal("02", net.ReturnResult);
            // 96.5 is written with the current culture's decimal separator, and a non-integer
            // gives "FEL".
            Run("Modulus", (96.5m).ToString());
            Assert.Equal("FEL", net.ReturnResult);
        }

        [Fact]
        public void UnknownFunction_ReturnsZeroAndKeepsReturnResult()
        {
            Run("Modulus", "1");
            // An unknown function returns 0 and leaves the "00" from the previous Modulus call in
            // ReturnResult.
            Assert.Equal(0, Run("Okänd", "x"));
            Assert.Equal("00", net.ReturnResult);
        }

        [Fact]
        public void InstalledPrinters_ListsCupsPrintersWithTheDefault()
        {
            Run("InstalledPrinters", string.Empty);
            // The list is one XML string declared as ISO-8859-1, with the default printer first
            // and then a Printer element per printer; PDF must be both the default and listed.
            Assert.StartsWith("<?xml version='1.0' encoding='ISO-8859-1'?><InstalledPrinters><DefaultPrinter>PDF</DefaultPrinter><Printers>", net.ReturnResult);
            Assert.Contains("<Printer><PrinterName>PDF</PrinterName></Printer>", net.ReturnResult);
        }

        [Fact]
        public void Babs_ApprovesAmountsAndBabsCloseHandsOverTheLast()
        {
            // BabsClose succeeds even before any amount has been approved.
            Assert.Equal(1, Run("BabsClose", string.Empty));
            Assert.Equal(1, Run("Babs", "125.50"));
            Assert.Equal("125.50", net.ReturnResult);
            // The Babs handler is reached through a remoting transparent proxy. The test reads it
            // from the private field netBabs by reflection, so renaming that field breaks this
            // test.
            Assert.True(RemotingServices.IsTransparentProxy(typeof(NetInterface).GetField("netBabs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(net)));
            // A non-number is declined with 0, and the last approved amount stays in ReturnResult,
            // which BabsClose then hands over unchanged.
            Assert.Equal(0, Run("Babs", "abc"));
            Assert.Equal("125.50", net.ReturnResult);
            Assert.Equal(1, Run("BabsClose", string.Empty));
            Assert.Equal("125.50", net.ReturnResult);
        }

        [Fact]
        public void BabsBatch_SettlesTheTotalAndTerminateGivesANewTerminal()
        {
            Run("Babs", "100");
            Run("Babs", "25.50");
            // 100 plus 25.50 gives the settled 125.50, which reaches ReturnResult at
            // BabsBatchClose.
            Assert.Equal(1, Run("BabsBatch", string.Empty));
            Assert.Equal(1, Run("BabsBatchClose", string.Empty));
            Assert.Equal("125.50", net.ReturnResult);

            Run("Babs", "10");
            // Terminate discards the 10 approved since the last batch, so the next batch settles
            // 0.00.
            Run("Terminate", string.Empty);
            Run("BabsBatch", string.Empty);
            Run("BabsBatchClose", string.Empty);
            Assert.Equal("0.00", net.ReturnResult);
        }

        [Fact]
        public void Sok_FindsLinesAndSokThreadHandsThemOverAtSokClose()
        {
            string file = WriteFile("lista.txt", "Kaffe 80\nMjölk 20\nkaffefilter 15\n");
            // Matching ignores case, so KAFFE finds both Kaffe and kaffefilter, joined with CRLF;
            // no match returns 0 and keeps the earlier lines.
            Assert.Equal(1, Run("Sök", file + ";KAFFE"));
            Assert.Equal("Kaffe 80\r\nkaffefilter 15", net.ReturnResult);
            Assert.Equal(0, Run("Sök", file + ";socker"));
            Assert.Equal("Kaffe 80\r\nkaffefilter 15", net.ReturnResult);

            // SökThread returns 1 at once with ReturnResult still empty; the found line appears
            // only after SökClose has waited for the search.
            Assert.Equal(1, Run("SökThread", file + ";mjölk"));
            Assert.Equal(string.Empty, net.ReturnResult);
            Assert.Equal(1, Run("SökClose", string.Empty));
            Assert.Equal("Mjölk 20", net.ReturnResult);
        }

        [Fact]
        public void Cash_HandsOverTheDrawerTotalOnStatusZero()
        {
            // For Cash, status 0 means success and ReturnResult is the drawer total, 10 + 2.50 =
            // 12.50; unparsable text gives -1 and keeps that total.
            Assert.Equal(0, Run("Cash", "10"));
            Assert.Equal(0, Run("Cash", "2.50"));
            Assert.Equal("12.50", net.ReturnResult);
            Assert.Equal(-1, Run("Cash", "tio"));
            Assert.Equal("12.50", net.ReturnResult);
        }

        [Fact]
        public void RapportPlus_OpensAnExistingReportAndRapportCloseNamesIt()
        {
            string report = WriteFile("dag.rpt", "rapport");
            // A missing report returns 0, while an existing one returns 1 with only its file name,
            // which RapportClose repeats.
            Assert.Equal(0, Run("RapportPlus", Path.Combine(dir, "saknas.rpt")));
            Assert.Equal(1, Run("RapportPlus", report));
            Assert.Equal("dag.rpt", net.ReturnResult);
            Assert.Equal(1, Run("RapportClose", string.Empty));
            Assert.Equal("dag.rpt", net.ReturnResult);
        }

        [Fact]
        public void Crystal_PreviewPrintAndExportNeedTheReport()
        {
            string report = WriteFile("faktura.rpt", "rapport");
            string export = Path.Combine(dir, "faktura.txt");
            // Every Crystal mode needs an existing report. Print hands back its full path, and
            // Export also needs a target after a semicolon, which it writes and returns.
            Assert.Equal(0, Run("CrystalPreview", Path.Combine(dir, "saknas.rpt")));
            Assert.Equal(1, Run("CrystalPrint", report));
            Assert.Equal(report, net.ReturnResult);
            Assert.Equal(0, Run("CrystalExport", report));
            Assert.Equal(1, Run("CrystalExport", report + ";" + export));
            Assert.Equal(export, net.ReturnResult);
            Assert.Contains(report, File.ReadAllText(export));
        }

        [Fact]
        public void Zip_WritesTheFilesIntoANewArchive()
        {
            string archive = Path.Combine(dir, "ut.zip");
            // Zip puts its status in ReturnResult as text: an archive name alone gives "0", and
            // one file added gives "1".
            Run("Zip", archive);
            Assert.Equal("0", net.ReturnResult);
            Run("Zip", archive + ";" + Path.GetFullPath("orders.xml"));
            Assert.Equal("1", net.ReturnResult);
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                // The entry is named by the file name alone and has the source file's full length.
                Assert.Equal(new FileInfo("orders.xml").Length, zip.GetEntry("orders.xml").Length);
            }
        }

        [Fact]
        public void FtpLoad_DownloadsFromTheLocalServerAndFtpCloseEndsIt()
        {
            string local = Path.Combine(dir, "hämtad.xml");
            // Fewer than four semicolon parts returns 0; the full input is URL, user, password and
            // local file.
            Assert.Equal(0, Run("FtpLoad", "ftp://127.0.0.1:2121/orders.xml;lanrivo"));
            Assert.Equal(1, Run("FtpLoad", "ftp://127.0.0.1:2121/orders.xml;lanrivo;lanrivo;" + local));
            Assert.Equal(local, net.ReturnResult);
            Assert.Equal(File.ReadAllText("orders.xml"), File.ReadAllText(local));
            Assert.Equal(1, Run("FtpClose", string.Empty));
        }

        [Fact]
        public void SmtpMail_ReachesTheLocalServer()
        {
            // The input is host, port, sender, recipient, subject and body; ReturnResult holds the
            // recipient.
            Assert.Equal(1, Run("SmtpMail", "127.0.0.1;2525;kassa@example.com;kontor@example.com;Dagsrapport;Kassan stämmer."));
            Assert.Equal("kontor@example.com", net.ReturnResult);
        }
    }
}
