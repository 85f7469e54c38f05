using System;
using System.Security.Principal;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Gets the information of the Selsarex Services running on the machine
    /// </summary>
    public class SelsarexServices : Collector
    {
        /// <summary>
        /// Key for the progress text shown while this collector runs, not the text itself.
        /// </summary>
        public override string ProgressOperation
        {
            get { return "ScServicesDescription_LT"; }
        }

        /// <summary>
        /// Prepares the commands to be executed
        /// </summary>
        /// <returns>Script status</returns>
        public override SdCmdTbl.Status Run()
        {
            try
            {
                AlvovioSecurityProductSettings prod_settings;
                // Installed fills prod_settings; when it reports false, prod_settings is not used,
                // so skip the collection and still report success.
                if (!new ProductSettingsFactory().Installed(out prod_settings))
                    return SdCmdTbl.Status.OK;
                // An explicit Name wins; otherwise the output is named from the product short name
                // plus "Services".
                new ScServices(prod_settings.Services).DirectCmd(new ObjectName(this), Name ?? prod_settings.Prod_ShortName + "Services", null);
                return SdCmdTbl.Status.OK;
            }
            catch (Exception e)
            {
                // Any failure is reported to every target and turns into ScriptFailed instead of
                // propagating.
                e.ReportTo(ReportException.To.All, Db);
                return SdCmdTbl.Status.ScriptFailed;
            }
        }
    }
} //namespace Alvovio.Diag.Products
