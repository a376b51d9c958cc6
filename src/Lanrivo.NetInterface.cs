/*
 * Implements a COM-callable dispatcher: a client sets Function and InputParameter, calls
 * StartFunction, then reads ReturnResult. StartFunction switches on the function name. It either
 * handles the request inline (a two-digit mod-97 value, writing IcaOnline.txt, choosing or listing
 * printers) or forwards it to a handler object from LanriVo.NetClient. Most handlers are created
 * on first use inside their own application domain, built by CreateAppDomain. Handler and domain
 * are kept in fields, so later calls reuse them until "Terminate" releases them.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Security.Policy;
using System.Security;
using System.Security.Permissions;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Drawing.Design;
using System.Security.Cryptography;
using LanriVo.NetClient;

namespace LanriVo.NetInterface
{
    /// <summary>
    /// Dual interface, so COM clients can bind early through the vtable or late through IDispatch.
    /// </summary>
    [Guid("58FC37FA-F842-4165-A9C7-BABBC893799E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface INetInterface
    {
        /// <summary>
        /// Write-only selector matched by StartFunction's switch; a name with no case makes
        /// StartFunction return 0 and leaves ReturnResult unchanged.
        /// </summary>
        string Function { set; }
        /// <summary>
        /// Passed unchanged to the chosen handler or inline routine; its format depends on the
        /// function, such as a number for Modulus or "a;file" for IcaOnline.
        /// </summary>
        string InputParameter { set; }
        /// <summary>
        /// Holds whatever the last call that set it produced; calls that fail or return early leave
        /// the earlier text in place.
        /// </summary>
        string ReturnResult { get; }

        /// <summary>
        /// Runs the function last set and returns its status code, whose meaning comes from the
        /// handler that produced it.
        /// </summary>
        int StartFunction();
    }


    /// <summary>
    /// All handler and domain state lives in one instance, so a client must keep the same object
    /// between a start call and its matching Close or Terminate.
    /// </summary>
    [Guid("58973877-DE5E-44f0-B1B4-F5D41F370D18")]
    public class NetInterface : INetInterface
    {
        private string inputParameter = string.Empty;
        /// <summary>
        /// Never reset at the start of a call, so each case decides whether the previous result
        /// survives.
        /// </summary>
        private string returnResult = string.Empty;

        /// <summary>
        /// Each handler is null until its first call and is nulled again by Terminate; all but
        /// netFtp are created inside the matching domain field below.
        /// </summary>
        private NetBpti netBabs;
        private NetSearch netSearch;
        private NetCash netCash;
        private NetRapport netRapport;
        private NetFtpLoad netFtp;
        private NetZip netZip;
        private NetCrystal netCrystal;
        private NetMail netMail;

        private string function;

        /// <summary>
        /// Remembered across Printer calls so the dialog reopens on the last confirmed printer;
        /// null until the user first confirms a dialog.
        /// </summary>
        private PrinterSettings printerSettings;

        /// <summary>
        /// Created lazily by CreateAppDomain and unloaded only by "Terminate". Each feature but
        /// FtpLoad creates its handler in its own domain.
        /// </summary>
        AppDomain searchDomain;
        AppDomain babsDomain;
        AppDomain cashDomain;
        AppDomain reportDomain;
        AppDomain zipDomain;
        AppDomain crDomain;
        AppDomain mailDomain;

        public string Function
        {
            set { function = value; }
        }

        public string InputParameter
        {
            set { inputParameter = value; }
        }

        public string ReturnResult
        {
            get { return returnResult; }
        }

        /// <summary>
        /// COM activation needs a public parameterless constructor; nothing is allocated until
        /// StartFunction runs.
        /// </summary>
        public NetInterface()
        {

        }

        /// <summary>
        /// Status starts at 0 and only handler cases assign it. The inline functions (IcaOnline,
        /// Modulus, Terminate, Printer, InstalledPrinters) therefore always return 0, and their
        /// outcome is read from ReturnResult alone.
        /// </summary>
        public int StartFunction()
        {
            int status = 0;
            try
            {
                switch (function)
                {
                    case "IcaOnline":
                        this.returnResult=IcaOnline();
                        break;

                    case "Modulus":
                        this.returnResult = CalculateModulus();
                        break;

                    // Releases the handlers and their domains. A domain is unloaded only if its
                    // handler was non-null, so a domain whose handler was already cleared stays
                    // loaded; the Zip and Mail domains are unloaded whenever they exist.
                    case "Terminate":
                        if (netCrystal!=null)
                        {
                            netCrystal.Close();
                            netCrystal = null;
                            if (crDomain != null)
                            {
                                AppDomain.Unload(crDomain);
                                crDomain = null;
                            }
                        }
                        if (netBabs != null)
                        {
                            netBabs.Terminate();
                            netBabs = null;
                            if (babsDomain != null)
                            {
                                AppDomain.Unload(babsDomain);
                                babsDomain = null;
                            }
                        }
                        if (netSearch != null)
                        {
                            netSearch.Close();
                            netSearch = null;
                            if (searchDomain != null)
                            {
                                AppDomain.Unload(searchDomain);
                                searchDomain = null;
                            }
                        }
                        if (netCash != null)
                        {
                            netCash = null;
                            if (cashDomain != null)
                            {
                                AppDomain.Unload(cashDomain);
                                cashDomain = null;
                            }
                        }
                        if (netRapport != null)
                        {
                            netRapport.Close();
                            netRapport = null;
                            if (reportDomain != null)
                            {
                                AppDomain.Unload(reportDomain);
                                reportDomain = null;
                            }
                        }

                        // Like Cash, Zip and Mail have no Close call here.
                        netZip = null;
                        netMail = null;
                        if (zipDomain != null) AppDomain.Unload(zipDomain);
                        if (mailDomain != null) AppDomain.Unload(mailDomain);
                        zipDomain = null;
                        mailDomain = null;

                        // The FtpLoad handler was created in this domain, so there is no domain to
                        // unload and dropping the reference is all that happens.
                        if (netFtp != null)
                        {
                            netFtp = null;
                        }
                        // Forces a collection now so the handlers dropped above are reclaimed
                        // before the next call.
                        GC.Collect();
                        break;

                    case "Babs":
                        //Babs
                        if (babsDomain==null) this.CreateAppDomain("Babs");
                        if (netBabs == null)
                        {
                            netBabs = babsDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetBpti") as NetBpti;
                        }

                        // Only status 1 copies the handler's ReturnResult; any other status leaves
                        // returnResult as it was.
                        status = netBabs.Start(inputParameter);
                        if (status==1) this.returnResult = netBabs.ReturnResult;
                        break;

                    case "BabsClose":
                        // Closing before any start returns 1 at once without touching
                        // ReturnResult.
                        if (netBabs == null) return 1;
                        status = netBabs.Close();
                        if (status==1) this.returnResult = netBabs.ReturnResult;
                        break;

                    case "BabsBatch":
                        //Babs
                        if (babsDomain==null) this.CreateAppDomain("Babs");
                        if (netBabs == null)
                        {
                            netBabs = babsDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetBpti") as NetBpti;
                        }

                        // The batch status is returned directly and ReturnResult is not updated;
                        // netBabs is shared with the "Babs" case.
                        return netBabs.Batch(inputParameter);
                       
                    case "BabsBatchClose":
                        if (netBabs == null) return 1;
                        status = netBabs.Close();
                        if (status == 1) this.returnResult = netBabs.ReturnResult;
                        break;

                    case "SökClose":
                        if (netSearch == null) return 1;
                        status = netSearch.Close();
                        if (status==1) this.returnResult = netSearch.ReturnResult;
                        break;

                    case "SökThread":
                        if (searchDomain==null) this.CreateAppDomain("Search");
                        if (netSearch == null)
                        {
                            netSearch = searchDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetSearch") as NetSearch;
                        }

                        // The result is cleared whatever the status, so a caller never reads back
                        // text from an earlier call here.
                        status = netSearch.StartThread(inputParameter);
                        this.returnResult = string.Empty;
                        break;

                    case "Sök":
                        if (searchDomain==null) this.CreateAppDomain("Search");
                        if (netSearch == null)
                        {
                            netSearch = searchDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetSearch") as NetSearch;
                        }

                        status = netSearch.Start(inputParameter);
                        if (status==1) this.returnResult = netSearch.ReturnResult;

                        break;

                    case "Cash":
                        if (cashDomain==null) this.CreateAppDomain("Cash");
                        if (netCash == null)
                        {
                            netCash = cashDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetCash") as NetCash;
                        }

                        status = netCash.Start(inputParameter);
                        // Unlike the other handlers, Cash copies its result when the status is 0.
                        if (status==0) this.returnResult = netCash.ReturnResult;
                        break;

                    case "Printer":
                        // Shown modally on the calling thread; StartFunction does not return until
                        // the user closes it.
                        PrintDialog printDialog = new PrintDialog();
                         if (printerSettings != null) printDialog.PrinterSettings = printerSettings;
                        // On Cancel the stored settings stay as they were. ReturnResult then names
                        // the last confirmed printer, or is empty if none was ever confirmed.
                        if (printDialog.ShowDialog() == DialogResult.OK)
                        {
                            printerSettings = printDialog.PrinterSettings;
                        }
                        if (printerSettings != null)
                            this.returnResult = printerSettings.PrinterName;
                        else this.returnResult = string.Empty;
                        break;

                    case "InstalledPrinters":

                        // A new PrintDocument's settings refer to the default printer until
                        // PrinterName is set. The default is therefore reported before the loop
                        // below overwrites the name.
                        PrintDocument pd = new PrintDocument();
                        PrinterSettings.StringCollection installedPrinters = PrinterSettings.InstalledPrinters;
                        // With no installed printers the result is an empty string rather than an
                        // empty XML document.
                        if (installedPrinters.Count > 0)
                        {
                            StringBuilder xs = new StringBuilder();
                            // The declaration names ISO-8859-1, but the text is returned as a .NET
                            // string; byte encoding is left to whoever writes it out.
                            xs.Append("<?xml version='1.0' encoding='ISO-8859-1'?>");
                            xs.Append("<InstalledPrinters>");
                            if (pd.PrinterSettings.IsDefaultPrinter)
                            {
                                if (pd.PrinterSettings.IsValid)
                                    xs.Append("<DefaultPrinter>" + pd.PrinterSettings.PrinterName + "</DefaultPrinter>");
                                else
                                    xs.Append("<DefaultPrinter>Standardskrivaren felaktig</DefaultPrinter>");
                            }
                            xs.Append("<Printers>");
                            // Each printer is checked by assigning its name and testing IsValid;
                            // invalid ones are left out, so three installed printers with one
                            // invalid yield two Printer elements.
                            for (int p = 0; p < installedPrinters.Count; p++)
                            {
                                pd.PrinterSettings.PrinterName = installedPrinters[p];
                                if (pd.PrinterSettings.IsValid) xs.Append("<Printer><PrinterName>" + installedPrinters[p] + "</PrinterName></Printer>");
                            }
                            xs.Append("</Printers></InstalledPrinters>");
                            // Runs over the whole text; only ampersands are escaped, and the fixed
                            // markup contains none, so only printer names change.
                            xs.Replace("&", "&amp;");
                            this.returnResult = xs.ToString();
                        }
                        else this.returnResult = string.Empty;

                        break;

                    case "RapportPlus":
                        if (reportDomain==null) this.CreateAppDomain("Report");
                        if (netRapport == null)
                        {
                            netRapport = reportDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetRapport") as NetRapport;
                        }

                        status = netRapport.Start(inputParameter);
                        if (status==1) this.returnResult = netRapport.ReturnResult;
                        break;

                    case "RapportClose":
                        if (netRapport == null) return 1;
                        status = netRapport.Close();
                        if (status==1) this.returnResult = netRapport.ReturnResult;
                        break;

                    // This handler is created with new in the current domain, so it shares this
                    // domain's lifetime instead of getting its own.
                    case "FtpLoad":
                        if (netFtp == null)
                        {
                            netFtp = new NetFtpLoad();
                        }

                        status = netFtp.Start(inputParameter);
                        if (status==1) this.returnResult = netFtp.ReturnResult;
                        break;

                    case "FtpClose":
                        if (netFtp == null) return 1;
                        status = netFtp.Close();
                        if (status==1) this.returnResult = netFtp.ReturnResult;
                        break;

                    case "Zip":
                        if (zipDomain==null) this.CreateAppDomain("Zip");

                        if (netZip == null)
                        {
                            netZip = zipDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetZip") as NetZip;
                        }
                        status = netZip.Start(inputParameter);
                        // The Zip status is turned into the text "1" or "0" instead of taking any
                        // text from the handler.
                        if (status == 1) this.returnResult = "1";
                        else this.returnResult = "0";
                        break;

                    // Preview, Print and Export share one handler and domain and differ only in
                    // the mode string passed to Start.
                    case "CrystalPreview":
                        if (crDomain==null) this.CreateAppDomain("Crystal");
                        if (netCrystal == null)
                        {
                            netCrystal = crDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetCrystal") as NetCrystal;
                        }

                        status = netCrystal.Start("Preview", inputParameter);
                        if (status == 1) this.returnResult = netCrystal.ReturnResult;
                        break;
                    case "CrystalPrint":
                        if (crDomain==null) this.CreateAppDomain("Crystal");
                        if (netCrystal == null)
                        {
                            netCrystal = crDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetCrystal") as NetCrystal;
                        }

                        status = netCrystal.Start("Print", inputParameter);
                        if (status == 1) this.returnResult = netCrystal.ReturnResult;
                        break;

                    case "CrystalExport":
                        if (crDomain==null) this.CreateAppDomain("Crystal");
                        if (netCrystal == null)
                        {
                            netCrystal = crDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetCrystal") as NetCrystal;
                        }

                        status = netCrystal.Start("Export", inputParameter);
                        if (status == 1) this.returnResult = netCrystal.ReturnResult;
                        break;

                    case "SmtpMail":
                        // Mail follows the same lazy domain-then-handler creation, and copies the
                        // result only on status 1.
                        if (mailDomain == null) this.CreateAppDomain("Mail");
                        if (netMail == null)
                        {
                            netMail = mailDomain.CreateInstanceAndUnwrap("LanriVo.NetClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=51be57e27453c25b", "LanriVo.NetClient.NetMail") as NetMail;
                        }

                        status = netMail.Start(inputParameter);
                        if (status == 1) this.returnResult = netMail.ReturnResult;
                        break;
                }
                return status;

            }
            catch (Exception e)
            {
                // Any exception, including one from a handler in another domain, is shown in a
                // blocking message box. The status returned is the value held before the throw,
                // for example 0 when a Start call itself threw.
                MessageBox.Show("Exception : " + e.Message + "\n" + (e.InnerException != null ? e.InnerException.Message : string.Empty), "NetInterface");
                return status;
            }
        }

        /// <summary>
        /// Finds the smallest i in 0..99 that makes the input plus i leave remainder 1 modulo 97,
        /// and returns it as two digits. For example, 100 has remainder 3; 100 + 95 = 195 = 2 × 97
        /// + 1, so the result is "95".
        /// </summary>
        private string CalculateModulus()
        {
            decimal mod;
            // Parsing uses the current culture; text that is not a number throws, and the
            // exception ends up in StartFunction's catch.
            mod = Convert.ToDecimal(inputParameter);
            // For a whole non-negative number a match always occurs by i = 96, since 97
            // consecutive values cover every remainder. 195 itself matches at i = 0 and gives
            // "00".
            for (int i = 0; i < 100; i++)
            {
                if ((mod + i) % 97 == 1)
                {
                    return i.ToString("00");
                }
            }
            // Reached when no i matches, for example with a fractional input such as 12.5, whose
            // remainder always keeps its .5.
            return "FEL";
        }

        /// <summary>
        /// Parses InputParameter as "first;file" or just "file" and has the reader load that file.
        /// The output is written as IcaOnline.txt in the same directory, and its full path becomes
        /// ReturnResult.
        /// </summary>
        private string IcaOnline()
        {
            IcaOnline ica = new IcaOnline();
            // Parts after the second are ignored; an empty input gives one empty part, which takes
            // the single-part branch.
            string[] inp = inputParameter.Split(new char[] { ';' });
            string alfaFile = string.Empty;
            if (inp.Length > 1)
            {
                ica.ReadXml(inp[0], inp[1]);
                alfaFile = inp[1];
            }
            else
            {
                // With no separator, "0" is passed as the first argument in place of a
                // caller-supplied value.
                ica.ReadXml("0", inp[0]);
                alfaFile = inp[0];
            }
            string path;
            string fileName;

            // A bare file name has an empty directory, so Path.Combine yields just
            // "IcaOnline.txt", relative to the current directory.
            path = Path.GetDirectoryName(alfaFile);
            fileName = Path.GetFileNameWithoutExtension(alfaFile);
            string outputFile;

            outputFile = Path.Combine(path, "IcaOnline.txt");
            ica.WriteFile(outputFile);

            return outputFile;
 
        }

        /// <summary>
        /// Builds one isolated domain per feature name and stores it in that feature's field. The
        /// callers then create their handler inside it with CreateInstanceAndUnwrap and the
        /// strong-named LanriVo.NetClient assembly name.
        /// </summary>
        private void CreateAppDomain(string domain)
        {
            AppDomainSetup setup = new AppDomainSetup();
            // The new domain's application base is the current user's profile directory, expanded
            // at the moment the domain is created.
            setup.ApplicationBase = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
            // SingleDomain keeps loaded assemblies private to the new domain, so unloading it in
            // Terminate takes them with it.
            setup.LoaderOptimization = LoaderOptimization.SingleDomain;
            Evidence evidence = AppDomain.CurrentDomain.Evidence;
            Evidence partialEvidence = new Evidence();
            // Host evidence for the new domain consists only of the MyComputer zone.
            Zone mZone = new Zone(SecurityZone.MyComputer);
            partialEvidence.AddHost(mZone);
            // The domain is granted an unrestricted permission set.
            PermissionSet permissionSet = new PermissionSet(PermissionState.Unrestricted);
            permissionSet.AddPermission(new ReflectionPermission(PermissionState.Unrestricted));
            permissionSet.AddPermission(new SecurityPermission(PermissionState.Unrestricted));
            permissionSet.AddPermission(new SqlClientPermission(PermissionState.Unrestricted));
            // Each known name sets exactly one domain field; a name not listed here creates no
            // domain.
            switch (domain)
            {
                case "Babs":
                    // Passing null for the full-trust list means no assemblies are singled out
                    // beyond the grant set above.
                    babsDomain = AppDomain.CreateDomain("BabsDomain", partialEvidence, setup,permissionSet, null);
                    break;

                case "Cash":
                    cashDomain = AppDomain.CreateDomain("CashDomain", partialEvidence, setup, permissionSet, null);
                    break;

                case "Report":
                    reportDomain = AppDomain.CreateDomain("ReportDomain", partialEvidence, setup, permissionSet, null);
                    break;

                case "Search":
                    searchDomain = AppDomain.CreateDomain("SearchDomain", partialEvidence, setup, permissionSet, null);
                    break;

                case "Zip":
                    zipDomain = AppDomain.CreateDomain("ZipDomain", partialEvidence, setup, permissionSet, null);
                    break;

                case "Crystal":
                    crDomain = AppDomain.CreateDomain("CrystalDomain", partialEvidence, setup, permissionSet, null);
                    break;

                case "Mail":
                    mailDomain = AppDomain.CreateDomain("MailDomain", partialEvidence, setup, permissionSet, null);
                    break;
            }
        }
    }

}
