/*
 * Holds one MSI package from a product folder and turns values from three string dictionaries into
 * typed properties: the Property table, the CT_BS_Info table and the CT_Custom_Properties table.
 * DsSetupBase.InitProductDvd fills these dictionaries after construction. Every getter reads its
 * dictionary on each access, so results follow whichever dictionary is currently assigned. The
 * validation attributes on the getters describe the GUID-digit, required-string and sequence-range
 * checks. CompareTo lets a list of packages be sorted by SequenceNo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Validation;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsMsiFile : DsEntityBase, IComparable
    {
        [DataMember]
        public string MsiFileName { get; set; }

        [MasterSetupValidationAttributes.IsValidGuidDigitZero(ErrorMessage = "Last digit of MAINPRODUCTCODE in Property table in msi file must be zero!")]
        [DataMember]
        public Guid MainProductCodeOfMsiFileDb
        {
            get
            {
                // An empty MAINPRODUCTCODE value maps to Guid.Empty, like a missing key; any other
                // value must parse as a GUID or the Guid constructor throws FormatException.
                if (PropertyTableContent != null && PropertyTableContent.ContainsKey("MAINPRODUCTCODE"))
                {
                    if (String.IsNullOrEmpty(PropertyTableContent["MAINPRODUCTCODE"]))
                    {
                        return Guid.Empty;
                    }
                    return new Guid(PropertyTableContent["MAINPRODUCTCODE"]);
                }
                return Guid.Empty;
            }
            private set { }
        }

        [MasterSetupValidationAttributes.IsValidGuidDigitZero(ErrorMessage = "Last digit of ProductCode in Property table in msi file must be zero!")]
        [DataMember]
        public Guid ProductCodeOfMsiFileDb
        {
            get
            {
                // A value that is present but does not parse as a GUID makes the Guid constructor
                // throw FormatException on every read.
                if (PropertyTableContent != null && PropertyTableContent.ContainsKey("ProductCode"))
                {
                    return new Guid(PropertyTableContent["ProductCode"]);
                }
                return Guid.Empty;
            }
            private set { }
        }

        [MasterSetupValidationAttributes.IsValidGuidDigitZero(ErrorMessage = "Last digit of UpgradeCode in Property table in msi file must be zero!")]
        [DataMember]
        public Guid UpgradeCodeOfMsiFileDb
        {
            get
            {
                if (PropertyTableContent != null && PropertyTableContent.ContainsKey("UpgradeCode"))
                {
                    return new Guid(PropertyTableContent["UpgradeCode"]);
                }
                return Guid.Empty;
            }
            private set { }
        }

        [Required(AllowEmptyStrings = false, ErrorMessage = "ProductVersion in msi file property table is missing")]
        [DataMember]
        public string ProductVersionOfMsiFileDb
        {
            get
            {
                // A missing row yields an empty string, which the Required attribute with
                // AllowEmptyStrings false reports as missing.
                if (PropertyTableContent != null && PropertyTableContent.ContainsKey("ProductVersion"))
                {
                    return PropertyTableContent["ProductVersion"];
                }
                return string.Empty;
            }
            private set { }
        }

        [Required(AllowEmptyStrings = false, ErrorMessage = "CreationTimestamp in msi file property table is missing")]
        [DataMember]
        public string CreationTimestamp
        {
            get
            {
                if (PropertyTableContent != null && PropertyTableContent.ContainsKey("CreationTimestamp"))
                {
                    return PropertyTableContent["CreationTimestamp"];
                }
                return String.Empty;
            }
            private set { }
        }

        [DataMember]
        public int Transformations
        {
            get
            {
                // Only the exact string "1" gives 1; values such as "true" or " 1", or a missing
                // row, all give 0. DsSetupBase.IsMultiinstance depends on this 0/1 result.
                if (CT_BS_Info_TableContent != null && CT_BS_Info_TableContent.ContainsKey("Transformations"))
                {
                    if ("1" == CT_BS_Info_TableContent["Transformations"])
                    {
                        return 1;
                    }
                    return 0;
                }
                return 0;
            }
            private set { }
        }

        [Range(1, 99, ErrorMessage = "Invalid Sequence number - out of range (must be 1-99)!")]
        [DataMember]
        public int SequenceNo
        {
            get
            {
                // A missing row gives 0, which is outside the Range of 1 to 99 and so fails
                // validation. A non-numeric value makes Convert.ToInt32 throw FormatException, and
                // a null value converts to 0.
                if (CT_BS_Info_TableContent != null && CT_BS_Info_TableContent.ContainsKey("MsiInstallSequence"))
                {
                    return Convert.ToInt32(CT_BS_Info_TableContent["MsiInstallSequence"]);
                }
                return 0;
            }
            private set { }
        }

        [DataMember]
        public string DisplayVersionOfMsiFileDb
        {
            get
            {
                if (CT_BS_Info_TableContent != null && CT_BS_Info_TableContent.ContainsKey("DisplayVersion"))
                {
                    return CT_BS_Info_TableContent["DisplayVersion"];
                }
                // Falls back to "0", the same default DsSetupBase.DisplayVersion uses when there
                // is no MSI file at all.
                return "0";
            }
            private set { }
        }

        [DataMember]
        public int CpForceTargetDir
        {
            get
            {
                // Same rule as Transformations: only "1" counts. DsSetupBase.CpForceTargetDir
                // turns this value into a bool for the first package.
                if (CT_Custom_Properties_Content != null && CT_Custom_Properties_Content.ContainsKey("CP_FORCETARGETDIR"))
                {
                    if ("1" == CT_Custom_Properties_Content["CP_FORCETARGETDIR"])
                    {
                        return 1;
                    }
                    return 0;
                }
                return 0;
            }
            private set { }
        }

        /// <summary>
        /// The constructors start this dictionary empty and InitProductDvd replaces it. The two CT_
        /// dictionaries stay null until then, and every getter treats null like a missing key.
        /// </summary>
        public Dictionary<string, string> PropertyTableContent { get; set; }
        public Dictionary<string, string> CT_BS_Info_TableContent { get; set; }
        public Dictionary<string, string> CT_Custom_Properties_Content { get; internal set; }

        private DsMsiFile()
        {
            this.SequenceNo = 0;
            this.MsiFileName = String.Empty;
            this.PropertyTableContent = new Dictionary<string, string>();
            this.CpForceTargetDir = 0;
            this.DisplayVersionOfMsiFileDb = "0";
        }

        public DsMsiFile(string fileName)
        {
            this.SequenceNo = 0;
            // DsSetupBase passes this path to MsiData when reading the tables, so it must name a
            // readable MSI file.
            this.MsiFileName = fileName;
            this.PropertyTableContent = new Dictionary<string, string>();
            this.CpForceTargetDir = 0;
            this.DisplayVersionOfMsiFileDb = "0";
        }

        public override string ToString()
        {
            // Returns only the sequence number, e.g. "2", not the file name.
            return this.SequenceNo.ToString();
        }

        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for any other type. List.Sort in
            // DsSetupBase.SortMsiList calls this method to order packages ascending by SequenceNo,
            // e.g. 3, 1, 2 becomes 1, 2, 3.
            DsMsiFile other = (DsMsiFile)obj;
            return this.SequenceNo.CompareTo(other.SequenceNo);
        }
    }
}
