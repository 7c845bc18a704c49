using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Linq;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Enums;
using torneTec.SetupGen.MasterSetup.Core.Validation;
using static torneTec.SetupGen.MasterSetup.Core.Validation.MasterSetupValidationAttributes;
using torneTec.SetupGen.MasterSetup.Helper.ObjectHelper;
using Tornetec.SetupGen.Logging;
using torneTec.SetupGen.MasterSetup.Core.CommandParameters;
using torneTec.SetupGen.MasterSetup.Helper.Registry;
using System.Text;

namespace torneTec.SetupGen.MasterSetup.Core.Entities;

/// <summary>
/// Represents mapping for Product set data stored from Ds_Product_Set.xml to Midas.
/// </summary>
[DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities", IsReference = true)]
public class DsProductSet : DsEntityBase, IComparable<DsProductSet>
{
    /// <summary>
    /// Stays Guid.Empty until UiGuid is first read. It is not a data member, so a serialized copy
    /// gets a fresh value.
    /// </summary>
    private Guid uiGuid;

    /// <summary>
    /// Gets or sets the unique product set name.
    /// </summary>
    [DataMember(Order = 0)]
    [Required(AllowEmptyStrings = false, ErrorMessage = "The <UniqueProductSetName> of DsProductSet must not be null or empty.")]
    public string UniqueProductSetName { get; set; }

    /// <summary>
    /// Gets or sets the user interface name.
    /// </summary>
    [DataMember(Order = 1)]
    public string UiName { get; set; }

    
    /// <summary>
    /// Gets or sets the product set dependencies, not evaluated for MSI entries, already sorted in Master setup json.
    /// Contain all product sets that must be installed ahead to ensure that this product set will work. 
    /// If specified, one or more <PSetDependency> elements specify other product sets that the product set being defined requires to be present on the system.
    /// Neither <PSetRequires> nor <PSetDependency> represent the product set dependencies of the product sets they reference (such PSetDependency would be retrieved from the DVD config file of those products).
    /// Specifying <PSetDependency> or <PSetRequires> elements causes product sets to be installed regardless of whether their associated entry is set to Mandatory.
    /// </summary>
    [DataMember(Order = 2)]
    public List<string> ProductSetDependencies { get; set; }

    /// <summary>
    /// Gets or sets the product list.
    /// </summary>
    [DataMember(Order = 3)]
    public List<DsProductFeature> DsProductFeatures { get; set; }
    
    /// <summary>
    /// Gets or sets the user interface image.
    /// </summary>
    [DataMember(Order = 4)]
    public string UiImage { get; set; }

    /// <summary>
    /// Image obj from UiImage to use in wpf controls WIP
    /// </summary>
    [XmlIgnore]
    public Uri UiImagePath => new Uri(System.AppDomain.CurrentDomain.BaseDirectory + Path.Combine(ConfigurationManager.AppSettings["DefaultImagePath"], this.UiImage), UriKind.Absolute);

    /// <summary>
    /// Gets or sets a value indicating whether this instance is product set selected.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is product set selected; otherwise, <c>false</c>.
    /// </value>
    [XmlIgnore]
    public bool UiSelected { get; set; }

    /// <summary>
    /// UiSearchCount
    /// </summary>
    [XmlIgnore]
    public int UiSearchCount { get; set; }

    /// <summary>
    /// UiSearchIndex
    /// </summary>
    [XmlIgnore]
    public int UiSearchIndex { get; set; }

    /// <summary>
    /// Gets or sets the user interface prod set description.
    /// </summary>
    [DataMember(Order = 5)]
    public string UiProdSetDescription { get; set; }

    /// <summary>
    /// Gets or sets the user interface prod set instances.
    /// </summary>
    [DataMember(Order = 6)]
    public List<DsProductSetInstance> DsProductSetInstances { get; set; }

    /// <summary>
    /// Gets or sets the user interface product DsPackage names.
    /// </summary>
    [DataMember(Order = 7)]
    public List<string> DsProductUiNames { get; set; }

    /// <summary>
    /// Gets or sets the UI prod set lock message.
    /// </summary>
    [DataMember(Order = 8)]
    public string UiProdSetLockMessage { get; set; }

    /// <summary>
    /// Gets or sets the UI prod set lock message details.
    /// </summary>
    [DataMember(Order = 9)]
    public string UiProdSetLockMessageDetails { get; set; }

    /// <summary>
    /// Gets or sets the UI prod set warn message.
    /// </summary>
    [DataMember(Order = 10)]
    public string UiProdSetWarnMessage { get; set; }

    /// <summary>
    /// Gets or sets the UI prod set warn message details.
    /// </summary>
    [DataMember(Order = 11)]
    public string UiProdSetWarnMessageDetails { get; set; }

    /// <summary>
    /// Gets or sets the sort order.
    /// </summary>
    [DataMember(Order = 12)]
    [Required(AllowEmptyStrings = false, ErrorMessage = "The <SortOrder> of DsProductSet must not be null or empty.")]
    public int SortOrder { get; set; }

    /// <summary>
    /// Gets or sets the additional disk cost target MB.
    /// </summary>
    [DataMember(Order = 13)]
    [Required(AllowEmptyStrings = false, ErrorMessage = "The <AdditionalDiskCostTargetMb> of DsProductSet must not be null or empty.")]
    public int AdditionalDiskCostTargetMb { get; set; }

    /// <summary>
    /// Gets or sets the additional disk cost system MB.
    /// </summary>
    [DataMember(Order = 14)]
    [Required(AllowEmptyStrings = false, ErrorMessage = "The <AdditionalDiskCostSystemMb> of DsProductSet must not be null or empty.")]
    public int AdditionalDiskCostSystemMb { get; set; }

    /// <summary>
    /// Gets or sets the multi instance.
    /// </summary>
    [DataMember(Order = 15)]
    public bool? MultiInstance { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether not on media.
    /// </summary>
    [DataMember(Order = 16)]
    public bool NotOnMedia { get; set; }

    /// <summary>
    /// Gets or sets the eulas.
    /// </summary>
    [DataMember(Order = 17)]
    public List<string> Eulas { get; set; }

    /// <summary>
    /// Gets or sets the SessionManagerIncluded.
    /// </summary>
    [DataMember(Order = 18)]
    public bool? SessionManagerIncluded { get; set; }

    /// <summary>
    /// Gets or sets the RunSessionManagerDefault.
    /// </summary>
    [DataMember(Order = 19)]
    public bool? RunSessionManagerDefault { get; set; }

    /// <summary>
    /// Gets or sets the UiGuid.
    /// </summary>
    [XmlIgnore]
    internal Guid UiGuid 
    { 
        get
        {
            // Lazily assigned once per object and stable after that. The getter mutates state, so
            // it is not thread-safe on first access.
            if (this.uiGuid.Equals(Guid.Empty))
            {
                this.uiGuid = Guid.NewGuid();
            }

            return this.uiGuid;
        }
    }

    /// <summary>
    /// Creates a new instance of the DsProductSet class.
    /// </summary>
    public DsProductSet()
    {
        this.UiImage = string.Empty;
        this.UiProdSetDescription = string.Empty;
        this.DsProductSetInstances = new List<DsProductSetInstance>();
        this.MultiInstance = null;
        this.SessionManagerIncluded = null;
        this.RunSessionManagerDefault = null;
        this.DsProductFeatures = new List<DsProductFeature>();
        this.ProductSetDependencies = new List<string>();
        this.UiName = string.Empty;
        this.UniqueProductSetName = string.Empty;
        this.UiProdSetLockMessage = string.Empty;
        this.NotOnMedia = false;
        this.UiProdSetLockMessageDetails = string.Empty;
        this.UiProdSetWarnMessage = string.Empty;
        this.UiProdSetWarnMessageDetails = string.Empty;
        this.UiSelected = false;
        this.UiSearchCount = 0;
        this.UiSearchIndex = 0;
        this.SortOrder = 0;
        this.AdditionalDiskCostSystemMb = 0;
        this.AdditionalDiskCostTargetMb = 0;
        this.Eulas = new List<string>();
    }

    /// <summary>
    /// Validates entity properties.
    /// </summary>
    /// <param name="valErrors">Output list of validation errors.</param>
    /// <returns>Is  valid.</returns>
    public override bool Validate(out List<string> valErrors)
    {
        // The self-reference check runs only after the attribute checks pass, so a failing base
        // validation hides it.
        bool isValid = base.Validate(out valErrors);

        if (isValid)
        {
            foreach (var unsortedDependingProdSet in this.ProductSetDependencies)
            {
                // Only a direct self-dependency is caught here, with ordinal case-sensitive
                // equality. Longer cycles are not detected in this method.
                if (unsortedDependingProdSet.Equals(this.UniqueProductSetName))
                {
                    isValid = false;
                    string msg = "Error: Self referencing UniqueProductSetName: <" + this.UniqueProductSetName + ">, has ProductSetDependencies to <" + unsortedDependingProdSet + ">";
                    valErrors.Add(msg);
                    Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage(msg);
                }
            }
        }

        return isValid;
    }

    /// <summary>
    /// GetProductList, if wished for summary in dialog
    /// </summary>
    /// <returns></returns>
    public string GetProductList()
    {
        // A null list yields an empty string; null or empty names are skipped below.
        if (this.DsProductUiNames == null)
        {
            return string.Empty;
        }
        string os = string.Empty;
        foreach (string s in this.DsProductUiNames)
        {
            if (!string.IsNullOrEmpty(s))
                os += "- " + s + "\r\n";
        }
        return os;
    }

    /// <summary>
    /// GetProductDependencyList for the ProductSetDependencies, see addition CircularProductSetDependencyCheck for performance speedup
    /// </summary>
    /// <param name="names"></param>
    /// <returns></returns>
    public string GetProductDependencyList(IEnumerable<string> names)
    {
        string os = string.Empty;
        if (names != null)
        {
            foreach (string s in names)
            {
                if (!string.IsNullOrEmpty(s))
                    os += "- " + s + "\r\n";
            }
        }
        return os;
    }

    /// <summary>
    /// true if product set has any "search" key in its product name or prod set description for UI search function
    /// </summary>
    /// <param name="search"></param>
    /// <returns></returns>
    public bool HasSearchTerm(string search)
    {
        if (string.IsNullOrEmpty(search))
        {
            return false;
        }
        // Dependency names are also searched, and the parts are joined without separators, so a
        // hit may span the boundary between two parts.
        string strthis = this.UiProdSetDescription + string.Join(" ", this.ProductSetDependencies);
        if (this.DsProductUiNames != null)
            strthis += string.Join(" ", this.DsProductUiNames);
        // dumb count
        this.UiSearchCount = strthis.ToLower().Select((c, i) => strthis.ToLower().Substring(i)).Count(sub => sub.StartsWith(search.ToLower()));
        return this.UiSearchCount > 0;
    }

    /// <summary>
    /// For display gui not repair
    /// <param name="getReferencedTags">Gets all changeable standard product flavor for ProductSets e.g including Instrumentation data. In </param>
    /// <param name="showAll"></param>
    /// </summary>
    public string GetSummary(InstallationActionStateEnum state, List<string> referencedReleases, bool getReferencedTags = false, bool showAll = false)
    {
        string summary = string.Empty;

        // Only instances whose action state matches the requested state are summarized.
        var x = this.DsProductSetInstances.Where(e => e.UiActionState == state).ToList();
        foreach (var instance in x)
        {
            bool headerWritten = false;
            // Filter unwanted entries from PS_AddUp_Dvd_Tag_Selection, e.g. with State "Dependent Install" or "Disabled & Selected"
            if (!showAll && ((instance.UiActionState == InstallationActionStateEnum.DependentInstall && (instance.SelectionState == SelectionStateEnum.InstalledAndSelected || instance.SelectionState == SelectionStateEnum.InstalledAndNotSelected))
            || (instance.UiActionState == InstallationActionStateEnum.DisabledSelected && instance.SelectionState == SelectionStateEnum.InstalledAndSelected)))
            {
                continue;
            }

            // Instances without products still get a header and a "No item defined" line, except
            // when listing referenced tags.
            if (!getReferencedTags && instance.Products.Count == 0)
            {
                summary += "[x]" + instance.UiName + "\n";
                summary += "[i]No item defined.\n";
                continue;
            }

            foreach (var prod in instance.Products)
            {
                // A product is listed when its having referenced releases matches
                // getReferencedTags. In Repair, every product is listed.
                if (!(prod.ReferencedReleases.Count != 0 == getReferencedTags || state == InstallationActionStateEnum.Repair))
                {
                    continue;
                }

                if (!headerWritten)
                {
                    summary += "[x]" + instance.UiName + "\n";
                    headerWritten = true;
                }

                string reli = string.Empty;
                // Sorts the product's own list in place, so this summary mutates the instance
                // data.
                prod.ReferencedReleases.Sort();
                foreach (string releaseNW in prod.ReferencedReleases)
                {
                    int ind = referencedReleases.IndexOf(releaseNW);
                    if (ind >= 0)
                    {
                        // Releases are shown by 1-based position in referencedReleases; unknown
                        // releases are dropped. For example, positions 0 and 2 give "1, 3".
                        reli += $"{ind + 1}, ";
                    }
                }

                reli = reli.TrimEnd(',', ' ');
                if (!string.IsNullOrEmpty(prod.UiPath)) // Repair gets from DB_SubFolder the path of prod.UiPath
                {
                    summary += "[i]Installation Path: " + prod.UiPath + "[p]" + reli + "[/p]\n";
                }
                else
                {
                    string path;
                    // Any bitness other than the exact string "x64" falls back to the x86 target
                    // directory. The instance postfix is appended to the subfolder before the path
                    // is combined.
                    if (prod.UiBitSize.Equals("x64"))
                    {
                        path = Path.Combine(DsBasicInformation.GlobalTargetDirX64, prod.UiSubFolder + instance.UiInstancePathPostfix);
                    }
                    else
                    {
                        path = Path.Combine(DsBasicInformation.GlobalTargetDirX86, prod.UiSubFolder + instance.UiInstancePathPostfix);
                    }
                    summary += "[i]Installation Path: " + path + "[p]" + reli + "[/p]\n";
                }
            }
        }

        if (!string.IsNullOrEmpty(summary))
        {
            // The end marker is added only when something was written, so an empty summary stays
            // empty.
            summary += "[n]\n";
        }

        return summary;
    }

    /// <summary>
    /// Clone 
    /// </summary>
    /// <param name="dvdId"></param>
    /// <param name="installState"> repair or not</param>
    /// <returns></returns>
    public DsProductSet Clone(string dvdId, InstallStateEnum installState)
    {
        // Any positive aborted flag for this DVD forces selected installed instances into Repair
        // below.
        var isRepairAborted = AbortedFlags.GetAbortedFlag(dvdId) > 0;

        Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Cloning data for DsProductSet.UniqueProductSetName <{0}>", this.UniqueProductSetName);
        // Works on a deep copy so the state changes below never touch the source set.
        DsProductSet clone = ObjectCopier.CloneClass<DsProductSet>(this);

        foreach (DsProductSetInstance instance in clone.DsProductSetInstances)
        {
            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"Start instance ID <{instance.InstanceId}> Before clone: instance.SelectionState: {instance.SelectionState}, instance.UiActionState: {instance.UiActionState}, instance.UiActionDefaultState: {instance.UiActionDefaultState}");
            switch (instance.SelectionState)
            {
                case SelectionStateEnum.InstalledAndNotSelected:
                    if (installState == InstallStateEnum.Repair)
                    {
                        instance.UiActionState = InstallationActionStateEnum.NoAction; // don't want to be touched by repair
                        // The default state records the installed reality, while the action stays
                        // NoAction so repair leaves the instance alone.
                        instance.UiActionDefaultState = InstallationActionStateEnum.IsInstalled; // will be rewritten to reflect the state as is -> meaning repair process for the combination installed but not selected contradicts the absence of a check mark
                    }
                    else  // install or uninstall
                    {
                        instance.UiActionState = InstallationActionStateEnum.Deinstall;
                        instance.UiActionDefaultState = InstallationActionStateEnum.Deinstall;
                    }
                    break;
                case SelectionStateEnum.InstalledAndSelected:
                    if (installState == InstallStateEnum.Repair)
                    {
                        // In Repair, a selected installed instance is repaired only when a load
                        // file was given or an earlier repair was aborted; otherwise it is just
                        // marked installed.
                        if (!string.IsNullOrEmpty(MsCmdLineStates.LoadFileName) || isRepairAborted)
                        {
                            instance.UiActionState = InstallationActionStateEnum.Repair; // should be okay, because has the indicator, that repair gui user select something, plus aborted repair setting so it gets process bad.
                        }
                        else
                        {
                            instance.UiActionState = InstallationActionStateEnum.IsInstalled;// Installed but not selected - used by SetupEngine
                        }
                    }
                    else if (installState == InstallStateEnum.Install && MsCmdLineStates.Configonly && string.IsNullOrEmpty(MsCmdLineStates.LoadFileName))
                    {
                        instance.UiActionState = InstallationActionStateEnum.NoAction;
                    }
                    else // install or uninstall
                    {
                        instance.UiActionState = InstallationActionStateEnum.IsInstalled;// Installed but not selected - used by SetupEngine
                    }

                    // The default state is IsInstalled for every branch of this case.
                    instance.UiActionDefaultState = InstallationActionStateEnum.IsInstalled;
                    break;
                case SelectionStateEnum.NotInstalledAndSelected:
                    instance.UiActionState = InstallationActionStateEnum.Install;
                    instance.UiActionDefaultState = InstallationActionStateEnum.Install;
                    break;
                default:  // NotInstalledAndNotSelected
                    // UiActionDefaultState is left as copied for not-installed, unselected
                    // instances.
                    instance.UiActionState = InstallationActionStateEnum.NoAction;
                    break;
            }
            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"End instance   ID <{instance.InstanceId}> After clone : instance.SelectionState: {instance.SelectionState}, instance.UiActionState: {instance.UiActionState}, instance.UiActionDefaultState: {instance.UiActionDefaultState}");

            // Points the copied instances back at the clone rather than the original set.
            instance.Parent = clone;
        }

        return clone;
    }

    /// <summary>
    /// sort with value, alphabetical after
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public int CompareTo(DsProductSet other)
    {
        // Sorts by SortOrder first and then by UiName in culture order. A null other throws.
        if (this.SortOrder != other.SortOrder)
        {
            return this.SortOrder.CompareTo(other.SortOrder);
        }
            
        return string.Compare(this.UiName, other.UiName, StringComparison.CurrentCulture);
    }

    /// <summary>
    /// Add install pathes, which stay installed if check "list orphans"
    /// </summary>
    /// <param name="orphanGuids"></param>
    /// <returns></returns>
    public string GetOrphanInstallPathes(List<Guid> orphanGuids)
    {
        StringBuilder sb = new StringBuilder();
        foreach (var instance in this.DsProductSetInstances)
        {
            foreach (DsProductFeature prod in instance.DsProductFeatures)
            {
                // Only instances whose transformed code is not in the orphan list are listed, and
                // only when they carry the UnselectOnUninstallAll flag.
                if (!orphanGuids.Contains(prod.TransformedMpc))
                {
                    // Unselect on UninstallAll flag
                    if (prod.UnselectOnUninstallAll == true)
                    {
                        sb.AppendLine("[i]Installation Path: "+prod.InstallLocation);
                    }
                }
            }
        }
        return sb.ToString();
    }
}
