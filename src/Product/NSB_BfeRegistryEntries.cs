using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework.SdOs;

namespace Alvovio.Diag.Products.Product
{
    /// <summary>
    /// Selsarex Basic BFE Registry class
    /// </summary>
    class NSB_BfeRegistryEntries : BaseBfeRegistryEntries 
    {
        /// <summary>
        /// Static, so one cache is shared by every instance, whatever OS type and architecture each
        /// was constructed with.
        /// </summary>
        private static SortedDictionary<String, List<RegEntry>> dictBFE = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inOsType">Operation system type</param>
        /// <param name="inOsArchitecture">Operation system architecture</param>
        public NSB_BfeRegistryEntries(OsType inOsType, OsArchitecture inOsArchitecture)
            : base(inOsType, inOsArchitecture)
        {     
        }

        /// <summary>
        /// BFE registry for Selsarex Starter All OS architecture x86/x64
        /// </summary>
        public SortedDictionary<string, List<RegEntry>> BFERegistryEntries
        {
            get 
            {

                // An empty result counts as not loaded, so the keys are fetched again on each read
                // until some come back.
                if (null == dictBFE || (0 == dictBFE.Count))
                {
                    dictBFE = GetOsSpecificBfeKeys();
                }

                return dictBFE;

            }
        }
    }
}
