/*
 * Lists every resource in a binary by type, name and language, by loading it as a data file and
 * nesting the three Win32 enumerations: types, then names per type, then languages per name. A
 * GCHandle to the private list travels as the extra parameter through all three levels, and the
 * innermost callback appends one entry per language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Tornetec.Regfree.Utilities
{
    internal class RessourceEnumerator
    {
        private readonly List<NativeRessource> resources = new List<NativeRessource>();

        public RessourceEnumerator(string dllName)
        {
            this.DllName = dllName;
            // The list is filled once in the constructor; later changes to the file are not seen.
            this.ReadResources();
        }

        public string DllName { get; private set; }

        public NativeRessource[] Resources
        {
            // Returns a copy, so callers cannot alter the stored list.
            get { return this.resources.ToArray(); }
        }

        /// <summary>
        /// Each callback returns what the nested enumeration returns, so a failure at a deeper
        /// level stops the outer one.
        /// </summary>
        private static bool ResourceTypeCallBack(IntPtr moduleHandle, IntPtr resourceType, IntPtr additionalParam)
        {
            return NativeMethods.EnumResourceNames(
                   moduleHandle,
                   resourceType,
                   ResourceNameCallBack,
                   additionalParam);
        }

        private static bool ResourceNameCallBack(IntPtr moduleHandle, IntPtr resourceType, IntPtr resourceName, IntPtr additionalParam)
        {
            return NativeMethods.EnumResourceLanguages(
                   moduleHandle,
                   resourceType,
                   resourceName,
                   ResourceLanguageCallBack,
                   additionalParam);
        }

        private static bool ResourceLanguageCallBack(IntPtr moduleHandle, IntPtr resourceType, IntPtr resourceName, ushort languageId, IntPtr additionalParam)
        {
            // Recovers the list from the GCHandle passed down from ReadResources.
            var handle = (GCHandle)additionalParam;
            List<NativeRessource> list = (List<NativeRessource>)handle.Target;
            string name;
            // Integer identifiers become decimal text; string identifiers are read from the
            // pointer.
            if (NativeMethods.IsIntResource(resourceName))
            {
                name =
                    ((int)resourceName).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                name = Marshal.PtrToStringUni(resourceName);
            }

            string type;
            if (NativeMethods.IsIntResource(resourceType))
            {
                // Integer types are shown by their ResourceType enum name.
                type =
                    ((NativeMethods.ResourceType)(int)resourceType).ToString();
            }
            else
            {
                type = Marshal.PtrToStringUni(resourceType);
            }

            list.Add(new NativeRessource { Name = name, RessourceType = type, Language = languageId });

            return true;
        }

        private void ReadResources()
        {
            IntPtr handle = NativeMethods.LoadLibraryEx(this.DllName, IntPtr.Zero, NativeMethods.DLL_LOAD_LIBRARY_AS_DATAFILE);
            NativeMethods.HandleResourceResult(handle);
            // The GCHandle keeps the list reachable while native code holds it, and it is freed in
            // finally after the library is released.
            GCHandle iHadnle = GCHandle.Alloc(this.resources);
            try
            {
                NativeMethods.EnumResourceTypes(handle, ResourceTypeCallBack, (IntPtr)iHadnle);
            }
            finally
            {
                NativeMethods.FreeLibrary(handle);
                iHadnle.Free();
            }
        }
    }
}
