/*
 * Converts an XML order export into semicolon-separated text records and writes them to a file.
 * IcaOnline loads the XML into a DataSet and treats its first table as orders. For each order it
 * calls Exportpost.AddOrder, then AddRow for the rows of child tables, passing each parent before
 * its children. Exportpost keeps per-order state between these calls: AddOrder builds a customer
 * header and clears the VAT and discount collections, and the amount, VAT and discount rows fill
 * them. A product-line row without item data then emits the order's summary records from that
 * state, and records pile up in one list until WriteFile writes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Data;

namespace LanriVo.NetInterface
{
    /// <summary>
    /// Holds one Exportpost for its whole lifetime, so records from several ReadXml calls collect
    /// in the same list and WriteFile writes them all together.
    /// </summary>
    class IcaOnline
    {             

        Exportpost record = new Exportpost();
        /// <summary>
        /// Layout selector passed to every AddRow call. It keeps its last value, so calling
        /// ReadXml(fileName) after ReadXml(typ, fileName) reuses the earlier typ. On a fresh
        /// instance it is empty, which matches none of the values AddRow checks, so no product or
        /// reference lines are written.
        /// </summary>
        string noRows = string.Empty;

        public IcaOnline()
        {           

        }

        /// <summary>
        /// Sets the layout selector before reading; AddRow compares it with "0", "4", "5", "6" and
        /// "7".
        /// </summary>
        public void ReadXml(string typ, string fileName)
        {
            noRows = typ;
            ReadXml(fileName);
        }

        public void ReadXml(string fileName)
        {
            // DataSet.ReadXml infers tables and parent-child relations from how the elements are
            // nested; the first inferred table is then used as the order table.
            XmlDataDocument xmldoc = new XmlDataDocument();
            xmldoc.DataSet.ReadXml(fileName);

            DataTable dtr = xmldoc.DataSet.Tables[0];

            DataRow[] dr, dr2, dr3;

            // Numbers orders from 1 within this call and becomes tmpNr, which is written into
            // every record of that order; a second call starts again at 1.
            Int32 count = 0;
            foreach (DataRow item in dtr.Rows)
            {
                count++;
                // AddOrder has to run before the order's child rows because it resets the header
                // and clears the per-order VAT and discount collections that those rows fill.
                record.AddOrder(count, item);            

                // Child tables are walked up to three levels below the order, and each row found
                // is passed to AddRow once with its table name. Rows at the fourth level are not
                // read.
                foreach (DataRelation rsType in dtr.ChildRelations)
                {
                    DataTable tmType = rsType.ChildTable;
                    
                    // A child table with relations of its own has its rows added inside the loop
                    // over those relations; a table without them goes to the else branch, which
                    // adds its rows directly.
                    if (tmType.ChildRelations.Count > 0)
                    {
                        foreach (DataRelation rsType2 in tmType.ChildRelations)
                        {
                            // GetChildRows uses the outer relation, so the same child rows are
                            // read again for each relation of the child table; they are added
                            // only with the first.
                            dr = item.GetChildRows(rsType);

                            foreach (DataRow drType in dr)
                            {
                                // The parent row is added before the code descends into its
                                // children. AddRow uses parent rows such as orderAmount and
                                // exVatByVatCode to set amountRecord and vatLineRecord, and the
                                // vatLineItems rows read next depend on those values.
                                if (rsType2 == tmType.ChildRelations[0]) record.AddRow(noRows, tmType.TableName, drType);
                                DataTable tmType2 = rsType2.ChildTable;
                                if (tmType2.ChildRelations.Count > 0)
                                {
                                    foreach (DataRelation rsType3 in tmType2.ChildRelations)
                                    {
                                        // Same re-read as one level up: drType's children along
                                        // rsType2 are fetched once for each relation of tmType2,
                                        // but the rows are added only on the first.
                                        dr2 = drType.GetChildRows(rsType2);

                                        foreach (DataRow drType2 in dr2)
                                        {
                                            if (rsType3 == tmType2.ChildRelations[0]) record.AddRow(noRows, tmType2.TableName, drType2);
                                            DataTable tmType3 = rsType3.ChildTable;

                                            if (tmType3.ChildRelations.Count > 0)
                                            {
                                                foreach (DataRelation rsType4 in tmType3.ChildRelations)
                                                {
                                                    dr3 = drType2.GetChildRows(rsType3);

                                                    foreach (DataRow drType3 in dr3)
                                                    {
                                                        // At this depth the row itself is added once, with
                                                        // the first relation, and the tables under rsType4
                                                        // are not descended into.
                                                        if (rsType4 == tmType3.ChildRelations[0]) record.AddRow(noRows, tmType3.TableName, drType3);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // tmType3 has no relations below it, so each of its
                                                // rows is added once, directly.
                                                dr3 = drType2.GetChildRows(rsType3);
                                                foreach (DataRow drType3 in dr3)
                                                {
                                                    record.AddRow(noRows ,tmType3.TableName, drType3);                                                    
                                                }
                                            }

                                        }
                                    }

                                }
                                else
                                {
                                    // tmType2 has no relations below it, so its rows are added
                                    // directly, once for each drType.
                                    dr2 = drType.GetChildRows(rsType2);
                                    foreach (DataRow drType2 in dr2)
                                    {
                                        record.AddRow(noRows ,tmType2.TableName, drType2);                                        
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // This child table has no relations of its own, so its rows are added once
                        // each with no deeper walk.
                        dr = item.GetChildRows(rsType);
                        foreach (DataRow drType in dr)
                        {
                            record.AddRow(noRows ,tmType.TableName, drType);                            
                        }
                    }
                }
            }
        }

        public void WriteFile(string fileName)
        {
            // Each record becomes one line encoded in code page 1252, and an existing file is
            // overwritten. The list is not cleared afterwards, so a later call writes these
            // records again along with any added since.
            File.WriteAllLines(fileName, record.ExportRecords.ToArray(), Encoding.GetEncoding(1252));
        }
    }
    /// <summary>
    /// Builds export records one order at a time from the rows IcaOnline passes in. Its fields
    /// carry the current order's header, totals and flags from AddOrder through the AddRow calls
    /// that follow.
    /// </summary>
    class Exportpost
    {
        /// <summary>
        /// Set from the latest orderAmount row and compared with the summed per-rate amounts when
        /// the summary is written.
        /// </summary>
        decimal exVatTotal = 0;
        decimal vatAmountTotal = 0;
        decimal total = 0;

        decimal shippingExVatTotal = 0;
        decimal shippingVatAmountTotal = 0;
        decimal shippingTotal = 0;

        string discountType;
        string discountName;
        decimal discountAmount = 0;

        /// <summary>
        /// Holds the record being built. Between records it is reset to the order's header prefix,
        /// so each line starts with the customer fields.
        /// </summary>
        StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Copy of the header prefix, taken in the summary branch of AddRow and used to restore sb
        /// after each record; AddOrder does not reset it.
        /// </summary>
        string sbSave = string.Empty;            

        /// <summary>
        /// Amount excluding VAT for each whole VAT percent, for goods and, on the next line, for
        /// shipping, filled from vatLineItems rows. Add throws ArgumentException if one order
        /// repeats a rate.
        /// </summary>
        Dictionary<int, decimal> totalExc = new Dictionary<int, decimal>();
        Dictionary<int, decimal> totalShippingExc = new Dictionary<int, decimal>();

        /// <summary>
        /// Keyed by discount name, so two discounts with the same name in one order throw
        /// ArgumentException.
        /// </summary>
        Dictionary<string, decimal> discount = new Dictionary<string, decimal>();

        /// <summary>
        /// Name of the last amount table and the last VAT group table seen. vatLineItems rows are
        /// routed by these two values, so the parent rows must have been passed first.
        /// </summary>
        string amountRecord = string.Empty;
        string vatLineRecord = string.Empty;
       
        List<String> exportRecords = new List<String>();

        public List<String> ExportRecords
        {
            get
            {
                return exportRecords;
            }
        }

        Int32 tmpNr = 0;

        string orderId = string.Empty;
        string receipt = string.Empty;
        string orderDate = string.Empty;
        string costCenter = string.Empty;

        /// <summary>
        /// Columns are read by name through Columns[name].Ordinal. The indexer returns null for an
        /// absent column, so every column read here except soCustomerNumber must exist in the order
        /// table.
        /// </summary>
        public void AddOrder(Int32 count, System.Data.DataRow row )
        {
            orderId = row.ItemArray[row.Table.Columns["orderID"].Ordinal].ToString();
            receipt = row.ItemArray[row.Table.Columns["receiptID"].Ordinal].ToString();
            orderDate = row.ItemArray[row.Table.Columns["orderDate"].Ordinal].ToString();
            costCenter = row.ItemArray[row.Table.Columns["costCenter"].Ordinal].ToString();

            tmpNr = count;
                        

            // Drops the previous order's record so that sb starts with this order's header.
            sb.Length = 0;            

            string adress = row.ItemArray[row.Table.Columns["companyAddress"].Ordinal].ToString();
            // companyAddress holds up to three parts split by commas; they are written in the order
            // first, third, second, and a missing part is written empty.
            string[] fortnox = adress.Split(new Char[] { ',' });
            // With more than three parts, as in "a,b,c,d", only the first three are used.
            if (fortnox.Length < 3) Array.Resize(ref fortnox, 3);
            String akt = string.Empty;
                      
            if (row.Table.Columns.Contains("soCustomerNumber"))
                akt = row.ItemArray[row.Table.Columns["soCustomerNumber"].Ordinal].ToString();

            // soCustomerNumber is used when the column exists and its value is non-empty;
            // otherwise atgCustomerNumber is used.
            if (String.IsNullOrEmpty(akt))
                sb.AppendFormat("{0};", row.ItemArray[row.Table.Columns["atgCustomerNumber"].Ordinal].ToString());
            else            
                sb.AppendFormat("{0};", akt);

            
            sb.AppendFormat("{0};", row.ItemArray[row.Table.Columns["companyName"].Ordinal].ToString());

            sb.AppendFormat("{0};", fortnox[0]);
            sb.AppendFormat("{0};", fortnox[2]);            
            sb.AppendFormat("{0};", fortnox[1]);
            // Hyphens are removed, so "123456-7890" is written as "1234567890".
            sb.AppendFormat("{0};", row.ItemArray[row.Table.Columns["organizationalNumber"].Ordinal].ToString().Replace("-", ""));
            // Two fixed fields close the header, giving eight semicolon-terminated fields ahead of
            // each record's own content.
            sb.Append("2;N;");
            
            //Rensa sammanställning momslinjer
            totalExc.Clear();
            totalShippingExc.Clear();
            // Discounts are cleared along with the VAT totals, so each order's summary lists only
            // its own discounts.
            discount.Clear();

                   
          
        }

        /// <summary>
        /// Dispatches on the table name and ignores rows of any table not listed. Order matters:
        /// amount, VAT and discount rows must arrive before the product-line row that writes the
        /// summary, because that branch reads what they stored.
        /// </summary>
        public void AddRow(string noRows, string table, System.Data.DataRow row)
        {
            switch (table)
            {
                // Stores the order totals and marks the vatLineItems rows that follow as goods.
                // Decimals are parsed with the invariant culture, so the XML must use a point as
                // the decimal separator, as in "125.50".
                case "orderAmount":
                    //rubriken
                    total = Convert.ToDecimal(row.ItemArray[row.Table.Columns["total"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    vatAmountTotal = Convert.ToDecimal(row.ItemArray[row.Table.Columns["vatAmountTotal"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    exVatTotal = Convert.ToDecimal(row.ItemArray[row.Table.Columns["exVatTotal"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    amountRecord = table;
                    break;

                // Stores the shipping totals; vatLineItems rows that follow are counted as
                // shipping.
                case "shippingAmount":                    
                    //rubriken
                    shippingTotal = Convert.ToDecimal(row.ItemArray[row.Table.Columns["total"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    shippingVatAmountTotal = Convert.ToDecimal(row.ItemArray[row.Table.Columns["vatAmountTotal"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    shippingExVatTotal = Convert.ToDecimal(row.ItemArray[row.Table.Columns["exVatTotal"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    amountRecord = table;
                    break;

                // Only the group name is kept; it decides whether the following vatLineItems rows
                // are counted.
                case "vatAmountByCode":
                case "exVatByVatCode":
                    vatLineRecord = table;
                    break;

                case "vatLineItems":

                    // A line counts only under exVatByVatCode and goes to goods or shipping
                    // according to the last amount table seen; lines under vatAmountByCode are
                    // skipped. vatPercent goes through Convert.ToInt32, so it must be a whole
                    // number such as "25".
                    if (amountRecord == "orderAmount")
                    {
                        if (vatLineRecord == "exVatByVatCode")
                        {
                            Int32 vatRate = Convert.ToInt32(row.ItemArray[row.Table.Columns["vatPercent"].Ordinal].ToString());
                            decimal amount = Convert.ToDecimal(row.ItemArray[row.Table.Columns["amount"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                            totalExc.Add(vatRate, amount);
                        }
                    }

                    if (amountRecord == "shippingAmount")
                    {
                        if (vatLineRecord == "exVatByVatCode")
                        {
                            Int32 vatRate = Convert.ToInt32(row.ItemArray[row.Table.Columns["vatPercent"].Ordinal].ToString());
                            decimal amount = Convert.ToDecimal(row.ItemArray[row.Table.Columns["amount"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                            totalShippingExc.Add(vatRate, amount);
                        }
                    }

                    break;

                // Each discount is kept by name until the summary writes one line per entry.
                case "orderDiscounts":
                    discountType = row.ItemArray[row.Table.Columns["type"].Ordinal].ToString();
                    discountName = row.ItemArray[row.Table.Columns["name"].Ordinal].ToString();
                    discountAmount = Convert.ToDecimal(row.ItemArray[row.Table.Columns["amount"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                    discount.Add(discountName, discountAmount);

                    break;

                case "productLineItems":
                case "productLineItem":

                    // The branch depends on the row's shape. A row with a non-null first value and
                    // more than five columns is a product line; any other row of these two tables
                    // writes the order summary. ItemArray.Length equals the table's column count.
                    if (row.ItemArray[0] != DBNull.Value && row.ItemArray.Length > 5)
                    {
                            // Product lines are written only for the selector values "0", "4", "6"
                            // and "7"; for "6" and "7" an article line follows each one.
                            if (noRows == "0" | noRows == "4" | noRows == "6" | noRows == "7")
                            {
                                decimal totalDeposit = 0;

                                decimal amount = Convert.ToDecimal(row.ItemArray[row.Table.Columns["amount"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                if (! String.IsNullOrEmpty(row.ItemArray[row.Table.Columns["totalDeposit"].Ordinal].ToString()) )
                                    totalDeposit = Convert.ToDecimal(row.ItemArray[row.Table.Columns["totalDeposit"].Ordinal].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                                String namn = row.ItemArray[row.Table.Columns["name"].Ordinal].ToString();

                                // The name is cut to its first 30 characters.
                                if (namn.Length > 30)
                                    namn = namn.Substring(0, 30);

                                String sku = row.ItemArray[row.Table.Columns["productSkuId"].Ordinal].ToString();
                                String mnu = row.ItemArray[row.Table.Columns["productMeasureUnit"].Ordinal].ToString();

                                sb.Append(";");
                                sb.AppendFormat("{0};", namn);
                                // Quantity and amount share one field, right-aligned to 8 and 22
                                // characters. Quantity "3" and amount 12.5 give "       3", then
                                // 17 spaces and "12.50", with the decimal separator taken from the
                                // current culture. PadLeft never truncates, so longer values widen
                                // the field.
                                sb.AppendFormat("{0}{1};", row.ItemArray[row.Table.Columns["quantity"].Ordinal].ToString().PadLeft(8), amount.ToString("F2").PadLeft(22));
                                sb.Append(";;;");
                                sb.AppendFormat("{0}", tmpNr.ToString());
                                sb.Append(";"+ costCenter + ";");
                                exportRecords.Add(sb.ToString());
                                sb.Length = 0;
                                // Restoring from sbSave yields this order's header only if the
                                // summary branch has already run for this order, because that
                                // branch is where sbSave is set.
                                sb.Append(sbSave);


                                // Adds a second line with the article number and unit for
                                // selectors "6" and "7".
                                if (noRows == "6" | noRows == "7")
                                {
                                    sb.Append(";");
                                    sb.AppendFormat("Artikelnr: {0};", sku);                                    
                                    sb.AppendFormat("Enhet: {0};", mnu);
                                    sb.Append(";;;");
                                    sb.AppendFormat("{0}", tmpNr.ToString());
                                    sb.Append(";" + costCenter + ";");
                                    exportRecords.Add(sb.ToString());
                                    sb.Length = 0;
                                    sb.Append(sbSave);
                                }
                               
                            }                            
                    }
                    else
                    {
                        // sbSave is taken from sb as it stands, which right after AddOrder is the
                        // header alone. The records that follow for the order are rebuilt from it.
                        sbSave = sb.ToString();
                        // The first summary record is the header followed only by empty fields,
                        // the order number and the cost center.
                        sb.Append(";;;;;;");
                        sb.AppendFormat("{0}", tmpNr.ToString());
                        sb.Append(";" + costCenter + ";");
                        exportRecords.Add(sb.ToString());
                        sb.Length = 0;
                        sb.Append(sbSave);

                        // The reference line, which shows the cost center, is written only for
                        // selectors "4" and "5".
                        if (noRows == "4" | noRows == "5")
                        {
                            sb.Append(";");
                            sb.AppendFormat("Referens: {0};", costCenter);
                            sb.Append(";;;;;");
                            sb.AppendFormat("{0}", tmpNr.ToString());
                            sb.Append(";" + costCenter + ";");
                            exportRecords.Add(sb.ToString());
                            sb.Length = 0;
                            sb.Append(sbSave);
                        }

                        // Order date, order id and receipt follow as separate text records, each
                        // ending with the order number and cost center.
                        sb.Append(";");
                        sb.AppendFormat("Orderdatum: {0};", orderDate);
                        sb.Append(";;;;;");
                        sb.AppendFormat("{0}", tmpNr.ToString());
                        sb.Append(";" + costCenter + ";");
                        exportRecords.Add(sb.ToString());
                        sb.Length = 0;
                        sb.Append(sbSave);                        

                        sb.Append(";");
                        sb.AppendFormat("OrderId: {0};", orderId);                        
                        sb.Append(";;;;;");
                        sb.AppendFormat("{0}", tmpNr.ToString());
                        sb.Append(";" + costCenter + ";");                        
                        exportRecords.Add(sb.ToString());
                        sb.Length = 0;
                        sb.Append(sbSave);

                        sb.Append(";");
                        sb.AppendFormat("Kvitto : {0};", receipt);
                        sb.Append(";;;;;");
                        sb.AppendFormat("{0}", tmpNr.ToString());
                        sb.Append(";" + costCenter + ";");
                        exportRecords.Add(sb.ToString());
                        sb.Length = 0;
                        sb.Append(sbSave);
                                                
                        // tSum adds up every per-rate amount written below, for goods and shipping
                        // alike, so exVatTotal is compared against both together.
                        decimal tSum = 0;

                        // Only rates 25, 12 and 6 get lines, with quantity 1, the amount in
                        // current-culture format and codes 1, 2 and 3. Any other rate stays out of
                        // tSum and ends up in the VAT-free remainder. Example: 80.00 at 25 and
                        // 20.00 at 0, with exVatTotal 100.00, give one 25% line and a 20.00
                        // VAT-free line.
                        if (totalExc.ContainsKey(25))
                        {
                            tSum += totalExc[25];

                            sb.Append("0;");
                            sb.Append("Varor 25% moms;");
                            sb.Append(";");
                            sb.Append("1;");
                            sb.AppendFormat("{0};", totalExc[25].ToString());
                            sb.Append("1;");
                            sb.AppendFormat("{0}", tmpNr.ToString());
                            sb.Append(";" + costCenter + ";");
                           
                            exportRecords.Add(sb.ToString());
                            sb.Length = 0;
                            sb.Append(sbSave);
                        }

                        if (totalExc.ContainsKey(12))
                        {
                            tSum += totalExc[12];

                            sb.Append("0;");
                            sb.Append("Varor 12% moms;");
                            sb.Append(";");
                            sb.Append("1;");
                            sb.AppendFormat("{0};", totalExc[12].ToString());
                            sb.Append("2;");
                            sb.AppendFormat("{0}", tmpNr.ToString());
                            sb.Append(";" + costCenter + ";");
                            exportRecords.Add(sb.ToString());
                            sb.Length = 0;
                            sb.Append(sbSave);
                        }



                        if (totalExc.ContainsKey(6))
                        {
                            tSum += totalExc[6];

                            sb.Append("0;");
                            sb.Append("Varor 6% moms;");
                            sb.Append(";");
                            sb.Append("1;");
                            sb.AppendFormat("{0};", totalExc[6].ToString());
                            sb.Append("3;");
                            sb.AppendFormat("{0}", tmpNr.ToString());
                            sb.Append(";" + costCenter + ";");
                            exportRecords.Add(sb.ToString());
                            sb.Length = 0;
                            sb.Append(sbSave);
                        }

                        // Shipping lines use the same layout and rate codes as goods, labelled as
                        // freight.
                        if (totalShippingExc.ContainsKey(25))
                        {
                            tSum += totalShippingExc[25];

                            sb.Append("0;");
                            sb.Append("Frakt 25% moms;");
                            sb.Append(";");
                            sb.Append("1;");
                            sb.AppendFormat("{0};", totalShippingExc[25].ToString());
                            sb.Append("1;");
                            sb.AppendFormat("{0}", tmpNr.ToString());
                            sb.Append(";" + costCenter + ";");
                            exportRecords.Add(sb.ToString());
                            sb.Length = 0;
                            sb.Append(sbSave);                                                       
                        }

                        if (totalShippingExc.ContainsKey(12))
                        {
                            tSum += totalShippingExc[12];

                            sb.Append("0;");
                            sb.Append("Frakt 12% moms;");
                            sb.Append(";");
                            sb.Append("1;");
                            sb.AppendFormat("{0};", totalShippingExc[12].ToString());
                            sb.Append("2;");
                            sb.AppendFormat("{0}", tmpNr.ToString());
                            sb.Append(";" + costCenter + ";");
                            exportRecords.Add(sb.ToString());
                            sb.Length = 0;
                            sb.Append(sbSave);
                        }

                        if (totalShippingExc.ContainsKey(6))
                        {
                            tSum += totalShippingExc[6];

                            sb.Append("0;");
                            sb.Append("Frakt 6% moms;");
                            sb.Append(";");
                            sb.Append("1;");
                            sb.AppendFormat("{0};", totalShippingExc[6].ToString());
                            sb.Append("3;");
                            sb.AppendFormat("{0}", tmpNr.ToString());
                            sb.Append(";" + costCenter + ";");
                            exportRecords.Add(sb.ToString());
                            sb.Length = 0;
                            sb.Append(sbSave);
                        }

                        decimal moms = (exVatTotal - tSum);
                        // A gap of half a unit or less
                        // between exVatTotal and the summed per-rate amounts is treated as
                        // rounding and produces no VAT-free line. Example: exVatTotal 100.00,
                        // rates summing to 99.70 gives 0.30, no line; summing to 80.00 gives a
                        // 20.00 VAT-free line.
                        if (Math.Abs(moms) > 0.5m)
                        {
                            if (moms > 0)
                            {
                                // VAT-free lines carry code 0 in the field where rate lines carry
                                // 1, 2 or 3.
                                sb.Append("0;");
                                sb.Append("Varor momsfria;");
                                sb.Append(";");
                                sb.Append("1;");
                                sb.AppendFormat("{0};", moms.ToString());
                                sb.Append("0;");
                                sb.AppendFormat("{0}", tmpNr.ToString());
                                sb.Append(";" + costCenter + ";");
                                exportRecords.Add(sb.ToString());
                                sb.Length = 0;
                                sb.Append(sbSave);
                            }

                            // A negative remainder is written with quantity -1 and the amount
                            // without its sign, so quantity times amount carries the sign.
                            if (moms < 0)
                            {
                                sb.Append("0;");
                                sb.Append("Varor momsfria;");
                                sb.Append(";");
                                sb.Append("-1;");
                                sb.AppendFormat("{0};", (-moms).ToString());
                                sb.Append("0;");
                                sb.AppendFormat("{0}", tmpNr.ToString());
                                sb.Append(";" + costCenter + ";");
                                exportRecords.Add(sb.ToString());
                                sb.Length = 0;
                                sb.Append(sbSave);
                            }
                        }


                        // Writes one text record per discount as name, colon and amount with two
                        // decimals, for example "Member: 15.00".
                        if (discount.Count > 0 )           
                            foreach (KeyValuePair<string, decimal> entry in discount)
                            {
                                sb.Append(";");
                                sb.AppendFormat("{0}: {1};", entry.Key, entry.Value.ToString("F2"));

                                sb.Append(";;;;");
                                sb.AppendFormat("{0}", tmpNr.ToString());
                                sb.Append(";" + costCenter + ";");
                                exportRecords.Add(sb.ToString());
                                sb.Length = 0;
                                sb.Append(sbSave);
                            }
                        
                
                    }
                    break;
            }
        }

        public string ToString(DataRow item, Int32 typ)
        {                       

            return string.Empty;
        }      
    }
}
