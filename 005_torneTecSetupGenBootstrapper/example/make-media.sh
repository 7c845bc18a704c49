#!/bin/bash
# Makes example install media for the Bootstrapper in <dir>/media (SetupInfo.xml, programs.txt,
# docs.zip and Example.msi built with msitools' msibuild) and the unattended configuration
# <dir>/config.xml (the DataContract XML the Master Setup writes for --load). The msi.dll stand-in
# installs no files, so a pre-MSI action creates the installed Bootstrapper folder, which on Windows
# the package's own files would create.
# Usage: [CHILD_MEDIA=<child media dir>/] make-media.sh <dir> [instance digit 0-F] [product name]
# With CHILD_MEDIA the package runs that setup as a cascaded child after its own install (with
# --test: under Mono the parent process is named mono-sgen, not Bootstrapper). EXTRA_ACTIONS adds
# CT_BS_Action rows (one a line, columns separated by '|'); TRANSFORMATIONS=0 disables instances.
set -euo pipefail
DIR=$(realpath -m "${1:?usage: make-media.sh <dir> [instance] [name]}"); ID=${2:-0}; NAME=${3:-Example}
guid() { local h; h=$(printf '%s' "$1" | md5sum | tr a-f A-F); echo "{${h:0:8}-${h:8:4}-${h:12:4}-${h:16:4}-${h:20:11}$2}"; }
MPC=$(guid "$NAME" "$ID")
MEDIA=$DIR/media; WORK=$DIR/msi; mkdir -p "$MEDIA" "$WORK/CT_BS_Binaries" "$DIR/docs"
cat > "$MEDIA/SetupInfo.xml" <<XML
<SetupInfo DisplayName="torneTec $NAME" InstallationSetVersion="2024-A" ReleaseVersion="7.0" MsiPlatform="x64"
  CreationTimestamp="2024-01-31T13:05:07" SetupKind="Product" UniqueMsiSetupName="$NAME" MainProductCode="$MPC"
  DefaultTargetBaseDir="$DIR/target" DefaultTargetDir="$NAME" />
XML
printf 'ExampleEditor.exe;GUI\nExampleService.exe;GUIless\n' > "$MEDIA/programs.txt"
echo "Example documentation" > "$DIR/docs/Readme.txt"; (cd "$DIR/docs" && zip -q "$MEDIA/docs.zip" Readme.txt)
# The package database: package Main with the optional child Docs (GUIDs = the feature ids' GUIDs).
cat > "$WORK/CT_BS_Binaries/ReducedPackageDB.bin" <<'XML'
<PackageTree xmlns="http://torneTec.SetupGen.PackageDB" xmlns:z="http://schemas.microsoft.com/2003/10/Serialization/"><Name>Example</Name><Packages><Package z:Id="p1"><GUID>11111111-2222-3333-4444-555555555555</GUID><Name>Main</Name><UIName>Example program</UIName><UIDescription>The program</UIDescription><RelatedChilds><PackageRelation><DestinationPackage z:Id="p2"><GUID>66666666-7777-8888-9999-aaaaaaaaaaaa</GUID><Name>Docs</Name><UIName>Documentation</UIName><UIDescription>The documentation</UIDescription></DestinationPackage><IsRequired>false</IsRequired><IsOptional>true</IsOptional></PackageRelation></RelatedChilds></Package><Package z:Ref="p2" /></Packages></PackageTree>
XML
idt() { local name=$1; shift; printf '%s\r\n' "$@" > "$WORK/$name.idt"; }
T=$'\t'
idt Property "Property${T}Value" "s72${T}l0" "Property${T}Property" \
  "ProductCode${T}$(guid "$NAME product" 0)" "UpgradeCode${T}$(guid "$NAME upgrade" 0)" \
  "ProductName${T}torneTec $NAME" "ProductVersion${T}1.0.0" "Manufacturer${T}torneTec" "MAINPRODUCTCODE${T}$MPC" \
  "CreationTimestamp${T}2024-01-31T13:05:07" "DSTARGETDIR${T}$DIR/target/$NAME" "ProductLanguage${T}1033" "Transformations${T}${TRANSFORMATIONS:-1}" "TransformationsNamePrefix${T}_Set "
idt Feature "Feature${T}Feature_Parent${T}Title${T}Description${T}Display${T}Level${T}Directory_${T}Attributes" \
  "s38${T}S38${T}L64${T}L255${T}I2${T}i2${T}S72${T}i2" "Feature${T}Feature" \
  "Main_11111111_2222_3333_4444_555555555555${T}${T}Program${T}${T}1${T}1${T}${T}0" \
  "Docs_66666666_7777_8888_9999_aaaaaaaaaaaa${T}${T}Docs${T}${T}1${T}1${T}${T}0"
idt CT_BS_Info "Property${T}Value" "s72${T}L0" "CT_BS_Info${T}Property" \
  "MsiInstallSequence${T}1" "DisplayName${T}torneTec $NAME" "Publisher${T}torneTec"
idt CT_Custom_Properties "Property${T}Value" "s72${T}L0" "CT_Custom_Properties${T}Property" "CP_KEEPTARGETDIR${T}false"
idt CT_BS_Action "Name${T}Condition${T}UI${T}Executable${T}TrueActionArguments${T}FalseActionArguments${T}UIErrorMessage${T}IsVital${T}PostMsi${T}SequenceNumber${T}IsInternal" \
  "s72${T}S255${T}I2${T}S255${T}S0${T}S0${T}S0${T}I2${T}I2${T}I4${T}I2" "CT_BS_Action${T}Name" \
  "CreateBootstrapperDir${T}[_BsInstall]${T}0${T}General${T}CreateFolder;-folder [InstalledBootstrapperPath]${T}${T}${T}1${T}0${T}5${T}1" \
  "CreateTargetDir${T}[_BsInstall]${T}0${T}General${T}CreateFolder;-folder [DSTARGETDIR]${T}${T}${T}1${T}0${T}10${T}1" \
  "ExtractDocs${T}[_BsInstall]${T}0${T}General${T}ExtractZipFile;-zipFile docs.zip;-target [DSTARGETDIR]${T}${T}${T}1${T}1${T}100${T}1" \
  ${EXTRA_ACTIONS:+"${EXTRA_ACTIONS//|/$T}"} \
  ${CHILD_MEDIA:+"RunChildSetup${T}[_BsInstall]${T}0${T}RunBootstrapperSetup${T}--install --all --test --ignorependingreboot --msisearchpath=$CHILD_MEDIA${T}${T}${T}1${T}1${T}110${T}1"}
idt CT_BS_Binaries "Name${T}Length${T}Value" "s72${T}i4${T}v0" "CT_BS_Binaries${T}Name" \
  "ReducedPackageDB${T}$(stat -c %s "$WORK/CT_BS_Binaries/ReducedPackageDB.bin")${T}ReducedPackageDB.bin"
(cd "$WORK" && msibuild "$MEDIA/$NAME.msi" $(for t in *.idt; do printf -- '-i %s ' "$t"; done))
cat > "$DIR/config.xml" <<XML
<DsBootStrapperInput xmlns="http://torneTec.SetupGen.MasterSetup.Entities" xmlns:i="http://www.w3.org/2001/XMLSchema-instance" xmlns:a="http://schemas.microsoft.com/2003/10/Serialization/Arrays">
  <MainProductCode>${MPC:1:36}</MainProductCode>
  <DsUserInputProduct><MainProductCode>${MPC:1:36}</MainProductCode><DsBootStrapperProperties>
    <a:KeyValueOfstringstring><a:Key>DSTARGETDIR</a:Key><a:Value>$DIR/target/$NAME</a:Value></a:KeyValueOfstringstring>
    <a:KeyValueOfstringstring><a:Key>_BS_INSTANCE_ID</a:Key><a:Value>$ID</a:Value></a:KeyValueOfstringstring>
  </DsBootStrapperProperties></DsUserInputProduct>
  <Features><a:string>Main</a:string><a:string>Main\Docs</a:string></Features>
</DsBootStrapperInput>
XML
echo "$MEDIA/ $DIR/config.xml $MPC"
