/*
 * Reads the product's definition information and identifiers from the registry under the silo GUID
 * held in EPMP's static settings. Definition values from each subkey not named with Microdefs
 * become DefinitionDate rows saved in one NISDefinitionDates record. The MID and, for SCS, the PSN
 * value go into database variables, one of them named by EPMP.serialnumbervar. The status reflects
 * only whether any definition rows were found.
 */
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using Alvovio.Help;


namespace Alvovio.Diag.Products
{
    public class GetNISDefinitionDates :DataFormatter
    {
        public override string ProgressOperation
        {
            get
            {
                return "DefinitionDates_LT";
            }
        }
        public override SdCmdTbl.Status Run()
        {
            // This starting value is replaced before every return below.
            SdCmdTbl.Status status = SdCmdTbl.Status.Warning;
            DbVar dbo = new DbVar(this.Db);
            NISDefinitionDates writeDefinitionDateRow = new NISDefinitionDates();
            string definitionGroup = string.Empty;
            
            try
            {
                // confirm the silo is there
                if (EPMP.CurrentProductSettings == null || string.IsNullOrEmpty(EPMP.CurrentProductSettings.Prod_GUID))
                {
                    // Without settings or a GUID, nothing is read or written and the command ends
                    // Cancelled.
                    return this.LogSiloNotFound();           
                }
                string guid = EPMP.CurrentProductSettings.Prod_GUID;

                using (RegKey sharedefs = RegKey.Open("HKLM\\Software\\Selsarex\\" + guid + "\\SharedDefs", SystemView.X64))
                {
                    foreach (RegKey definitioninfo in sharedefs.Subkeys)
                    {
                        // Names are upper-cased before the test, so any subkey whose name contains
                        // microdefs in any case is skipped.
                        if (!definitioninfo.Name.ToUpper().Contains("MICRODEFS")) // Microdefs are no longer of interest
                        {
                            definitionGroup = definitioninfo.Name;
                            foreach (RegValue value in definitioninfo.Values)
                            {
                                // Keeps the text after the last backslash: A\B\xyz gives location
                                // 3 and the result xyz. A value with no backslash gives -1, so the
                                // whole string is kept.
                                int location = value.StringValue.LastIndexOf('\\');
                                string dateRevision = value.StringValue.Substring(location + 1);
                                writeDefinitionDateRow.DefinitionDatesList.Add(new DefinitionDate(definitionGroup, value.Name, dateRevision));
                            }
                        }
                    }
                }

                using (RegKey identifiers = RegKey.Open("HKLM\\Software\\Selsarex\\" + guid + "\\Identifiers", SystemView.X64))
                {
                    string mid = identifiers.GetStringValue("MID", "");
                    // The compare is case-sensitive. Any product whose short name is not exactly
                    // SCS stores MID under the serial variable. SCS instead stores MID as
                    // SCS.ENDPOINTID and the PSN value under the serial variable.
                    if (!EPMP.CurrentProductSettings.Prod_ShortName.Equals("SCS"))
                        dbo.Set<string>(EPMP.serialnumbervar, mid, this.Source);
                    else
                    {
                        dbo.Set<string>("SCS.ENDPOINTID", mid, this.Source);
                        using (RegKey pi = RegKey.Open("HKLM\\Software\\Selsarex\\" + guid + "\\ProductInfo", SystemView.X64))
                        {
                            // PSN is read only when the ProductInfo key object is non-null.
                            if (pi != null)
                            {
                                string psk = pi.GetStringValue("PSN", "");
                                dbo.Set<string>(EPMP.serialnumbervar, psk, this.Source);
                            }
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                // Errors are reported and swallowed, so rows gathered before a failure are still
                // graded and written below.
                ex.ReportToAlvovio(this.Db);
            }
            // Success needs at least one definition row; having none, including after an
            // exception, gives Partial.
            if (writeDefinitionDateRow.DefinitionDatesList.Count > 0)
            {
                status = SdCmdTbl.Status.Success;
            }
            else
            {
                status = SdCmdTbl.Status.Partial;
            }
            // The record is written even when its list is empty.
            writeDefinitionDateRow.Write(this.Db, false);
            return status;
        }

        private SdCmdTbl.Status LogSiloNotFound()
        {
            // Logs the product and OS details at Debug level, then reports Cancelled.
            string message = string.Format("silo id not found for product {0},  OS Full Name {1},  OS type {2}", this.ForProduct, EPMPProductWrite.InstalledOS.Name, EPMPProductWrite.InstalledOS.OsType);
            this.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Debug, message));
            return SdCmdTbl.Status.Cancelled;
        }

    }
}
