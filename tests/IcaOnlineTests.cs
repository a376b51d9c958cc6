/*
 * Runs the IcaOnline export end to end on two sample orders and checks its semicolon-separated
 * output. Export writes a copy of orders.xml, edited or not, into a new temp folder, so runs never
 * share files. It then calls StartFunction on that copy and reads the IcaOnline.txt beside it as
 * Windows-1252. Most facts match whole lines with Contains, so they fix the exact field layout but
 * not the line order.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace LanriVo.NetInterface.Tests
{
    /// <summary>
    /// IcaOnline through StartFunction, on a copy of orders.xml (two orders) in a folder of its own.
    /// </summary>
    public class IcaOnlineTests
    {
        /// <summary>
        /// The customer fields that open every line of order 1 and order 2. Each ends in a
        /// semicolon, so appended text starts the next field, and a leading semicolon leaves that
        /// field empty.
        /// </summary>
        private const string Kund1 = "5500;Lanrivo AB;Storgatan 1;271 39;Ystad;5560001234;2;N;";
        private const string Kund2 = "SO-9;Vo HB;Torget 2;222 20;Lund;9690005678;2;N;";

        private static string[] Export(string input, Func<string, string> change = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string orders = File.ReadAllText("orders.xml");
            File.WriteAllText(Path.Combine(dir, "orders.xml"), change == null ? orders : change(orders));

            NetInterface net = new NetInterface();
            net.Function = "IcaOnline";
            // Only the file name is replaced, so a layout prefix such as "4;orders.xml" survives
            // as "4;" followed by the copied file's full path.
            net.InputParameter = input.Replace("orders.xml", Path.Combine(dir, "orders.xml"));
            net.StartFunction();
            // The export must land as IcaOnline.txt in the orders file's folder, not in the
            // working directory.
            Assert.Equal(Path.Combine(dir, "IcaOnline.txt"), net.ReturnResult);
            return File.ReadAllLines(net.ReturnResult, Encoding.GetEncoding(1252));
        }

        [Fact]
        public void IcaOnline_WritesProductAndSummaryLinesOfEachOrder()
        {
            string[] lines = Export("orders.xml");

            Assert.Equal(18, lines.Length);
            Assert.Equal(Kund1 + ";;;;;;1;Butik 12;", lines[0]);
            Assert.Contains(Kund1 + ";OrderId: 1001;;;;;;1;Butik 12;", lines);
            Assert.Contains(Kund1 + "0;Varor 25% moms;;1;80.00;1;1;Butik 12;", lines);
            Assert.Contains(Kund1 + "0;Varor 12% moms;;1;20.00;2;1;Butik 12;", lines);
            Assert.Contains(Kund1 + "0;Frakt 25% moms;;1;10.00;1;1;Butik 12;", lines);
            Assert.Contains(Kund1 + "0;Varor momsfria;;1;10.00;0;1;Butik 12;", lines);
            Assert.Contains(Kund1 + ";Julrabatt: 5.00;;;;;1;Butik 12;", lines);
            // Product lines pack quantity and price into one field: the quantity is right-aligned
            // in 8 characters ("       2") and the price in 22 (17 spaces, then "80.00").
            Assert.Contains(Kund1 + ";Kaffe mellanrost 450 g extra s;       2                 80.00;;;;1;Butik 12;", lines);
            Assert.Contains(Kund1 + ";Mjölk;       1                 20.50;;;;1;Butik 12;", lines);
            Assert.Contains(Kund2 + ";Kvitto : R-2;;;;;;2;Butik 14;", lines);
            Assert.Contains(Kund2 + ";Bröd;       3                100.00;;;;2;Butik 14;", lines);
        }

        [Fact]
        public void IcaOnline_NegativeVatFreeRemainderCarriesItsSignInTheQuantity()
        {
            string[] lines = Export("orders.xml");

            // In order 2 the remainder is negative, so the line keeps the positive 10.00 and
            // carries the sign in the quantity, -1.
            Assert.Contains(Kund2 + "0;Varor momsfria;;-1;10.00;0;2;Butik 14;", lines);
        }

        [Fact]
        public void IcaOnline_GapOfHalfAUnitOrLessWritesNoVatFreeLine()
        {
            // In order 1 the 25%, 12% and freight lines total 110.00, so exVatTotal 120.00 leaves
            // the 10.00 vat-free line, while 110.50 leaves a gap of 0.50, which must write none.
            string[] lines = Export("orders.xml", xml => xml.Replace("<exVatTotal>120.00</exVatTotal>", "<exVatTotal>110.50</exVatTotal>"));

            Assert.DoesNotContain(lines, l => l.StartsWith(Kund1 + "0;Varor momsfria;"));
        }

        [Fact]
        public void IcaOnline_ChildTablesWithTablesOfTheirOwnAddEachRowOnce()
        {
            // Nested elements with tables of their own are added under the discount, a product and
            // a summary line, yet the output must equal the unedited export line for line.
            string[] lines = Export("orders.xml", xml => xml
                .Replace("<amount>5</amount>", "<amount>5</amount><articles><sku>7310</sku></articles><stores><store>12</store></stores>")
                .Replace("<productSkuId>7330</productSkuId>", "<productSkuId>7330</productSkuId><ean><code>1</code></ean><brand><name>Vo</name></brand>")
                .Replace("<vatPercent>12</vatPercent><amount>20.00</amount>", "<vatPercent>12</vatPercent><amount>20.00</amount><account><number>3002</number></account><note><text>Mjölk</text></note>"));

            Assert.Equal(Export("orders.xml"), lines);
        }

        [Fact]
        public void IcaOnline_AddressWithFewerPartsWritesTheMissingOnesEmpty()
        {
            // The address is read as street, city, postcode but written as street;postcode;city,
            // so dropping the third part leaves the postcode field empty.
            string[] lines = Export("orders.xml", xml => xml.Replace("Torget 2,Lund,222 20", "Torget 2,Lund"));

            Assert.Contains("SO-9;Vo HB;Torget 2;;Lund;9690005678;2;N;;Kvitto : R-2;;;;;;2;Butik 14;", lines);
        }

        [Theory]
        [InlineData("4", true, false, true)]
        [InlineData("6", true, true, false)]
        [InlineData("5", false, false, true)]
        public void IcaOnline_LayoutSelectsProductItemNumberAndReferenceLines(string layout, bool products, bool itemNumbers, bool reference)
        {
            // The layout number goes before the file name: 4 writes products and the reference
            // line, 6 writes products and item numbers, and 5 writes only the reference line.
            string[] lines = Export(layout + ";orders.xml");

            Assert.Equal(products, Array.Exists(lines, l => l.Contains(";Bröd;")));
            Assert.Equal(itemNumbers, Array.Exists(lines, l => l == Kund2 + ";Artikelnr: 7330;Enhet: st;;;;2;Butik 14;"));
            Assert.Equal(reference, Array.Exists(lines, l => l == Kund1 + ";Referens: Butik 12;;;;;;1;Butik 12;"));
        }
    }
}
