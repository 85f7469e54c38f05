/*
 * Holds the definition rows that GetNISDefinitionDates gathers, as one list-valued database record
 * tied to EPMP.dll.
 */
using Alvovio.Diag.Tables;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    public class NISDefinitionDates : DbVarClass<NISDefinitionDates>
    {
        protected override string Dll
        {
            get
            {
                return "EPMP.dll";
            }
        }
        public List<DefinitionDate> DefinitionDatesList
        {
            get;
            set;
        }

        public NISDefinitionDates()
        {
            // Starts with an empty list so callers can Add without a null check.
            DefinitionDatesList = new List<DefinitionDate>();
        }
    }

    /// <summary>
    /// One registry value: Name is the definition subkey, ValueName is the value's name, and
    /// DateRevision is the text after its last backslash.
    /// </summary>
    public class DefinitionDate
    {
        public string Name
        {
            get;
            set;
        }
        public string ValueName
        {
            get;
            set;
        }
        public string DateRevision
        {
            get;
            set;
        }

        public DefinitionDate()
        {
            // Fields default to empty strings rather than null.
            this.Name = string.Empty;
            this.ValueName = string.Empty;
            this.DateRevision = string.Empty;
        }
        public DefinitionDate(string name, string valueName, string dateRevision)
        {
            this.Name = name;
            this.ValueName = valueName;
            this.DateRevision = dateRevision;
        }


    }



}
