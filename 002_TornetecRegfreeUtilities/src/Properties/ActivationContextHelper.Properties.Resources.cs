using System.Text;
using System.Reflection;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
namespace Tornetec.Regfree.Utilities.Properties
{
    [CompilerGenerated()]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode()]
    class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tornetec.Regfree.Utilities.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string assemblymanifest_v1
        {
            get
            {
                return ResourceManager.GetString(nameof(assemblymanifest_v1), resourceCulture);
            }
        }

        internal static string assemblymanifest_v2
        {
            get
            {
                return ResourceManager.GetString(nameof(assemblymanifest_v2), resourceCulture);
            }
        }

        internal static string assemblymanifest_v3
        {
            get
            {
                return ResourceManager.GetString(nameof(assemblymanifest_v3), resourceCulture);
            }
        }

        internal static string CheckAssemblyHeaderInfo
        {
            get
            {
                return ResourceManager.GetString(nameof(CheckAssemblyHeaderInfo), resourceCulture);
            }
        }

        internal static string CheckerCheckRetrieveInfo
        {
            get
            {
                return ResourceManager.GetString(nameof(CheckerCheckRetrieveInfo), resourceCulture);
            }
        }

        internal static string ClsidName
        {
            get
            {
                return ResourceManager.GetString(nameof(ClsidName), resourceCulture);
            }
        }

        internal static string ColonHeaderLine
        {
            get
            {
                return ResourceManager.GetString(nameof(ColonHeaderLine), resourceCulture);
            }
        }

        internal static string DefaultManifestExtension
        {
            get
            {
                return ResourceManager.GetString(nameof(DefaultManifestExtension), resourceCulture);
            }
        }

        internal static string DefaultNewLine
        {
            get
            {
                return ResourceManager.GetString(nameof(DefaultNewLine), resourceCulture);
            }
        }

        internal static string Done
        {
            get
            {
                return ResourceManager.GetString(nameof(Done), resourceCulture);
            }
        }

        internal static string DoubleTabResultLine
        {
            get
            {
                return ResourceManager.GetString(nameof(DoubleTabResultLine), resourceCulture);
            }
        }

        internal static string DuplicateEntryHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(DuplicateEntryHeader), resourceCulture);
            }
        }

        internal static string DuplicateEntryLine
        {
            get
            {
                return ResourceManager.GetString(nameof(DuplicateEntryLine), resourceCulture);
            }
        }

        internal static string DuplicateIdCheckContentHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(DuplicateIdCheckContentHeader), resourceCulture);
            }
        }

        internal static string DuplicateIdCheckContentId
        {
            get
            {
                return ResourceManager.GetString(nameof(DuplicateIdCheckContentId), resourceCulture);
            }
        }

        internal static string DuplicatesCheckResultHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(DuplicatesCheckResultHeader), resourceCulture);
            }
        }

        internal static string DuplicatesCheckResultLine
        {
            get
            {
                return ResourceManager.GetString(nameof(DuplicatesCheckResultLine), resourceCulture);
            }
        }

        internal static string DuplicatesCheckResultLineEnding
        {
            get
            {
                return ResourceManager.GetString(nameof(DuplicatesCheckResultLineEnding), resourceCulture);
            }
        }

        internal static string ErrorClrClassAndComClassConflict
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorClrClassAndComClassConflict), resourceCulture);
            }
        }

        internal static string ErrorClrClassDefinesMultipleRuntimeVersions
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorClrClassDefinesMultipleRuntimeVersions), resourceCulture);
            }
        }

        internal static string ErrorClrClassMissesRuntimeVersion
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorClrClassMissesRuntimeVersion), resourceCulture);
            }
        }

        internal static string ErrorClrClassOverwritesComClass
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorClrClassOverwritesComClass), resourceCulture);
            }
        }

        internal static string ErrorCreatingManifest
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorCreatingManifest), resourceCulture);
            }
        }

        internal static string ErrorEnableDpiAwareDefinedinDll
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorEnableDpiAwareDefinedinDll), resourceCulture);
            }
        }

        internal static string ErrorExceptionExecutingRegasm
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorExceptionExecutingRegasm), resourceCulture);
            }
        }

        internal static string ErrorExecutingRegasm
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorExecutingRegasm), resourceCulture);
            }
        }

        internal static string ErrorGenericExceptionCollecting
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorGenericExceptionCollecting), resourceCulture);
            }
        }

        internal static string ErrorManifestCheckerInternalAndExternalManifestExists
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorManifestCheckerInternalAndExternalManifestExists), resourceCulture);
            }
        }

        internal static string ErrorManifestCheckerTrustinfoIncomplete
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorManifestCheckerTrustinfoIncomplete), resourceCulture);
            }
        }

        internal static string ErrorManifestCheckerTrustInfoInDll
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorManifestCheckerTrustInfoInDll), resourceCulture);
            }
        }

        internal static string ErrorManifestCheckerTrustInfoMissing
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorManifestCheckerTrustInfoMissing), resourceCulture);
            }
        }

        internal static string ErrorManifestCheckerWindowsCompatibilityUnknown
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorManifestCheckerWindowsCompatibilityUnknown), resourceCulture);
            }
        }

        internal static string ErrorManifestErrorInAssembly
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorManifestErrorInAssembly), resourceCulture);
            }
        }

        internal static string ErrorManifestGenerationHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorManifestGenerationHeader), resourceCulture);
            }
        }

        internal static string ErrorMissingTypelibEntryInManifest
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorMissingTypelibEntryInManifest), resourceCulture);
            }
        }

        internal static string ErrorMissingTypelibInManifest
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorMissingTypelibInManifest), resourceCulture);
            }
        }

        internal static string ErrorMixedDefinitionsinAssembly
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorMixedDefinitionsinAssembly), resourceCulture);
            }
        }

        internal static string ErrorMixedModeAssemblyDefinesComClasses
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorMixedModeAssemblyDefinesComClasses), resourceCulture);
            }
        }

        internal static string ErrorMultipleTypeLibsInSingleFile
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorMultipleTypeLibsInSingleFile), resourceCulture);
            }
        }

        internal static string ErrorNoAssemblyFound
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorNoAssemblyFound), resourceCulture);
            }
        }

        internal static string ErrorNoManifestFound
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorNoManifestFound), resourceCulture);
            }
        }

        internal static string ErrorNoValidManifestFound
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorNoValidManifestFound), resourceCulture);
            }
        }

        internal static string ErrorParameterAssemblyNotNull
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorParameterAssemblyNotNull), resourceCulture);
            }
        }

        internal static string ErrorParameterItemNotNull
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorParameterItemNotNull), resourceCulture);
            }
        }

        internal static string ErrorProcessorArchitectureMismatch
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorProcessorArchitectureMismatch), resourceCulture);
            }
        }

        internal static string ErrorTrustInfoInDllDefined
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorTrustInfoInDllDefined), resourceCulture);
            }
        }

        internal static string ErrorUpdatingWriteTime
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorUpdatingWriteTime), resourceCulture);
            }
        }

        internal static string ErrorWriteManifestToFile
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorWriteManifestToFile), resourceCulture);
            }
        }

        internal static string ErrorWritingExternalManifest
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorWritingExternalManifest), resourceCulture);
            }
        }

        internal static string ErrorWritingManifest
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorWritingManifest), resourceCulture);
            }
        }

        internal static string ErrorWrongProcessorArchitecture
        {
            get
            {
                return ResourceManager.GetString(nameof(ErrorWrongProcessorArchitecture), resourceCulture);
            }
        }

        internal static string ExcludedAssembliesHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(ExcludedAssembliesHeader), resourceCulture);
            }
        }

        internal static string ExclusionKey
        {
            get
            {
                return ResourceManager.GetString(nameof(ExclusionKey), resourceCulture);
            }
        }

        internal static string IidName
        {
            get
            {
                return ResourceManager.GetString(nameof(IidName), resourceCulture);
            }
        }

        internal static string InterfaceIdName
        {
            get
            {
                return ResourceManager.GetString(nameof(InterfaceIdName), resourceCulture);
            }
        }

        internal static string InterfaceName
        {
            get
            {
                return ResourceManager.GetString(nameof(InterfaceName), resourceCulture);
            }
        }

        internal static string LibidName
        {
            get
            {
                return ResourceManager.GetString(nameof(LibidName), resourceCulture);
            }
        }

        internal static string ManifestCheckerAddDependencyInfo
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerAddDependencyInfo), resourceCulture);
            }
        }

        internal static string ManifestCheckerCheckDependenciesHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerCheckDependenciesHeader), resourceCulture);
            }
        }

        internal static string ManifestCheckerCheckExternalPsLine
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerCheckExternalPsLine), resourceCulture);
            }
        }

        internal static string ManifestCheckerCheckInternalPsLine
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerCheckInternalPsLine), resourceCulture);
            }
        }

        internal static string ManifestCheckerCheckShowResultInfo
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerCheckShowResultInfo), resourceCulture);
            }
        }

        internal static string ManifestCheckerCheckTrustinfoComplete
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerCheckTrustinfoComplete), resourceCulture);
            }
        }

        internal static string ManifestCheckerErrorDependencyNotFound
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerErrorDependencyNotFound), resourceCulture);
            }
        }

        internal static string ManifestCheckerGlobalDependecyIgnored
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerGlobalDependecyIgnored), resourceCulture);
            }
        }

        internal static string ManifestCheckerNoDependenciesFound
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerNoDependenciesFound), resourceCulture);
            }
        }

        internal static string ManifestCheckerProgIdEntry
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerProgIdEntry), resourceCulture);
            }
        }

        internal static string ManifestCheckerProxyReferenceLine
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerProxyReferenceLine), resourceCulture);
            }
        }

        internal static string ManifestCheckerTrustInfoAvailable
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerTrustInfoAvailable), resourceCulture);
            }
        }

        internal static string ManifestCheckerVersionedProgIdEntry
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerVersionedProgIdEntry), resourceCulture);
            }
        }

        internal static string ManifestCheckerWindows10CompatibilityDefined
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerWindows10CompatibilityDefined), resourceCulture);
            }
        }

        internal static string ManifestCheckerWindows7CompatibilityDefined
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerWindows7CompatibilityDefined), resourceCulture);
            }
        }

        internal static string ManifestCheckerWindows81CompatibilityDefined
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerWindows81CompatibilityDefined), resourceCulture);
            }
        }

        internal static string ManifestCheckerWindows8CompatibilityDefined
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerWindows8CompatibilityDefined), resourceCulture);
            }
        }

        internal static string ManifestCheckerWindowsCompatibilityGuessed
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerWindowsCompatibilityGuessed), resourceCulture);
            }
        }

        internal static string ManifestCheckerWindowsVistaCompatibilityDefined
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCheckerWindowsVistaCompatibilityDefined), resourceCulture);
            }
        }

        internal static string ManifestCollectorCollectionResultHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorCollectionResultHeader), resourceCulture);
            }
        }

        internal static string ManifestCollectorCreatingRegasmRegfile
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorCreatingRegasmRegfile), resourceCulture);
            }
        }

        internal static string ManifestCollectorErrorPatching
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorErrorPatching), resourceCulture);
            }
        }

        internal static string ManifestCollectorFinishCollectInfo
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorFinishCollectInfo), resourceCulture);
            }
        }

        internal static string ManifestCollectorIgnoringLine
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorIgnoringLine), resourceCulture);
            }
        }

        internal static string ManifestCollectorMissingAssembly
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorMissingAssembly), resourceCulture);
            }
        }

        internal static string ManifestCollectorNoManifestInformation
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorNoManifestInformation), resourceCulture);
            }
        }

        internal static string ManifestCollectorNotCreatingNewManifest
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorNotCreatingNewManifest), resourceCulture);
            }
        }

        internal static string ManifestCollectorPatchStart
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorPatchStart), resourceCulture);
            }
        }

        internal static string ManifestCollectorRegasmRunningInfo
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorRegasmRunningInfo), resourceCulture);
            }
        }

        internal static string ManifestCollectorRegasmStart
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorRegasmStart), resourceCulture);
            }
        }

        internal static string ManifestCollectorRegisteredAssembliesHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorRegisteredAssembliesHeader), resourceCulture);
            }
        }

        internal static string ManifestCollectorRegisteringAssembly
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorRegisteringAssembly), resourceCulture);
            }
        }

        internal static string ManifestCollectorStartCollectInfo
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorStartCollectInfo), resourceCulture);
            }
        }

        internal static string ManifestCollectorSuccessWritingExternalManifest
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorSuccessWritingExternalManifest), resourceCulture);
            }
        }

        internal static string ManifestCollectorSuccessWritingManifest
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorSuccessWritingManifest), resourceCulture);
            }
        }

        internal static string ManifestCollectorUnregisteredAssembliesHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorUnregisteredAssembliesHeader), resourceCulture);
            }
        }

        internal static string ManifestCollectorUnregisteringAssembly
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorUnregisteringAssembly), resourceCulture);
            }
        }

        internal static string ManifestCollectorUsedAssembliesHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorUsedAssembliesHeader), resourceCulture);
            }
        }

        internal static string ManifestCollectorWritingManifestInfo
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorWritingManifestInfo), resourceCulture);
            }
        }

        internal static string ManifestCollectorWritteManifestInfo
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestCollectorWritteManifestInfo), resourceCulture);
            }
        }

        internal static string ManifestValidatorError
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestValidatorError), resourceCulture);
            }
        }

        internal static string ManifestValidatorWarning
        {
            get
            {
                return ResourceManager.GetString(nameof(ManifestValidatorWarning), resourceCulture);
            }
        }

        internal static string MissingProxiesName
        {
            get
            {
                return ResourceManager.GetString(nameof(MissingProxiesName), resourceCulture);
            }
        }

        internal static string MissingTypelibrariesName
        {
            get
            {
                return ResourceManager.GetString(nameof(MissingTypelibrariesName), resourceCulture);
            }
        }

        internal static string NamesName
        {
            get
            {
                return ResourceManager.GetString(nameof(NamesName), resourceCulture);
            }
        }

        internal static string ProgidAndVersionProgidName
        {
            get
            {
                return ResourceManager.GetString(nameof(ProgidAndVersionProgidName), resourceCulture);
            }
        }

        internal static string ProgidName
        {
            get
            {
                return ResourceManager.GetString(nameof(ProgidName), resourceCulture);
            }
        }

        internal static string ProxyStubClsidName
        {
            get
            {
                return ResourceManager.GetString(nameof(ProxyStubClsidName), resourceCulture);
            }
        }

        internal static string ReasonLine
        {
            get
            {
                return ResourceManager.GetString(nameof(ReasonLine), resourceCulture);
            }
        }

        internal static string ReferenceCheckHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(ReferenceCheckHeader), resourceCulture);
            }
        }

        internal static string ReferenceCheckResultLine
        {
            get
            {
                return ResourceManager.GetString(nameof(ReferenceCheckResultLine), resourceCulture);
            }
        }

        internal static string ReferenceHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(ReferenceHeader), resourceCulture);
            }
        }

        internal static string ReferenceReferenceName
        {
            get
            {
                return ResourceManager.GetString(nameof(ReferenceReferenceName), resourceCulture);
            }
        }

        internal static string ReferenceResultLine
        {
            get
            {
                return ResourceManager.GetString(nameof(ReferenceResultLine), resourceCulture);
            }
        }

        internal static string SingleTabResultLine
        {
            get
            {
                return ResourceManager.GetString(nameof(SingleTabResultLine), resourceCulture);
            }
        }

        internal static string SourceReferenceName
        {
            get
            {
                return ResourceManager.GetString(nameof(SourceReferenceName), resourceCulture);
            }
        }

        internal static string TypelibIdName
        {
            get
            {
                return ResourceManager.GetString(nameof(TypelibIdName), resourceCulture);
            }
        }

        internal static string UsedAssembliesHeader
        {
            get
            {
                return ResourceManager.GetString(nameof(UsedAssembliesHeader), resourceCulture);
            }
        }

        internal static string VersionedProgIdName
        {
            get
            {
                return ResourceManager.GetString(nameof(VersionedProgIdName), resourceCulture);
            }
        }

        internal static string WarningMergeManifestInDllNotSupported
        {
            get
            {
                return ResourceManager.GetString(nameof(WarningMergeManifestInDllNotSupported), resourceCulture);
            }
        }

        internal static string WarningProcessorArchitectureMix
        {
            get
            {
                return ResourceManager.GetString(nameof(WarningProcessorArchitectureMix), resourceCulture);
            }
        }
    }
}
