/*
 * Reads and replaces resources in a binary on disk through the Win32 resource functions, loading
 * the file only as a data file. Writing first clears the read-only attribute and looks up an
 * existing resource of the same type and identifier. If one is found, its language is recorded in
 * the shared CurrentLanguageId and the resource is deleted; the new bytes are then written under
 * that language or the neutral one. Overloads that take a uint identifier or a string type turn
 * them into pointer arguments before calling the IntPtr versions.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Tornetec.Regfree.Utilities
{
    internal class ResourceSerializer
    {
        static ResourceSerializer()
        {
            // -1 means no language is known, and writes then use the neutral language.
            CurrentLanguageId = -1;
        }

        private ResourceSerializer()
        {
        }

        /// <summary>
        /// Static state shared across calls. Nothing here resets it to -1; a write uses it only
        /// when the resource being written already exists.
        /// </summary>
        public static int CurrentLanguageId { get; set; }

        public static void WriteRessource(string fileName, byte[] resource, uint resourceId, uint ressourceType)
        {
            WriteRessource(fileName, resource, (IntPtr)resourceId, (IntPtr)ressourceType);
        }

        /// <summary>
        /// The type name is copied to unmanaged Unicode memory so it can be passed where a type
        /// pointer is expected, and it is freed in finally even if the write throws.
        /// </summary>
        public static void WriteRessource(string fileName, byte[] resource, uint resourceId, string ressourceType)
        {
            IntPtr ressourceTypeHandle = new IntPtr(0);
            try
            {
                ressourceTypeHandle = Marshal.StringToHGlobalUni(ressourceType);
                WriteRessource(fileName, resource, (IntPtr)resourceId, ressourceTypeHandle);
            }
            finally
            {
                if (ressourceTypeHandle != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ressourceTypeHandle);
                }
            }
        }

        public static void WriteRessource(string fileName, byte[] resource, IntPtr resourceId, IntPtr ressourceType)
        {
            try
            {
                MakeWriteable(fileName);

                IntPtr res;
                IntPtr handle = NativeMethods.LoadLibraryEx(fileName, IntPtr.Zero, NativeMethods.DLL_LOAD_LIBRARY_AS_DATAFILE);
                NativeMethods.HandleResourceResult(handle);
                try
                {
                    // res is checked again after the library is freed; by then it serves only as a
                    // flag that the resource existed.
                    res = NativeMethods.FindResource(handle, resourceId, ressourceType);
                    if (IntPtr.Zero != res)
                    {
                        // The extra parameter 1 tells the callback to store each language it sees,
                        // so the last one enumerated ends up in CurrentLanguageId.
                        NativeMethods.HandleResourceResult(
                            NativeMethods.EnumResourceLanguages(
                               handle,
                               ressourceType,
                               resourceId,
                               HandleResourceLanguageCallBack,
                               (IntPtr)1));
                    }
                }
                finally
                {
                    NativeMethods.FreeLibrary(handle);
                }

                int langId = NativeMethods.MAKELANGID(
                   (int)NativeMethods.LANG.LANG_NEUTRAL,
                   (int)NativeMethods.SUBLANG.SUBLANG_NEUTRAL);

                // E.g. an existing resource in language 1033 makes the new data be written as 1033
                // instead of neutral.
                if (IntPtr.Zero != res && CurrentLanguageId != -1)
                {
                    langId = CurrentLanguageId;
                }

                // An existing resource is removed in its own update session: UpdateResource with
                // null data and length 0 deletes it, and EndUpdateResource with false commits the
                // change.
                if (IntPtr.Zero != res)
                {
                    IntPtr updateHandle = NativeMethods.BeginUpdateResource(fileName, false);
                    NativeMethods.HandleResourceResult(updateHandle);
                    NativeMethods.HandleResourceResult(
                       NativeMethods.UpdateResource(updateHandle, ressourceType, resourceId, (UInt16)langId, null, 0));
                    NativeMethods.HandleResourceResult(NativeMethods.EndUpdateResource(updateHandle, false));
                }

                // A second session writes the new bytes; resource must not be null, because its
                // Length is read.
                IntPtr updateHandle2 = NativeMethods.BeginUpdateResource(fileName, false);
                NativeMethods.HandleResourceResult(updateHandle2);
                NativeMethods.HandleResourceResult(
                   NativeMethods.UpdateResource(updateHandle2, ressourceType, resourceId, (UInt16)langId, resource, (uint)resource.Length));
                NativeMethods.HandleResourceResult(NativeMethods.EndUpdateResource(updateHandle2, false));
            }

            // Ignore a missing resource type, rethrow all other errors
            catch (Win32Exception exception)
            {
                if (exception.NativeErrorCode != 1813)
                {
                    throw;
                }
            }

        }

        /// <summary>
        /// Clears only the ReadOnly bit and keeps the file's other attributes.
        /// </summary>
        public static void MakeWriteable(string fileName)
        {
            FileAttributes info = File.GetAttributes(fileName);

            if ((info & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                File.SetAttributes(fileName, info & ~FileAttributes.ReadOnly);
            }
        }

        public static byte[] ReadResource(string fileName, uint resourceId, string ressourceType)
        {
            byte[] res;
            IntPtr ressourceTypeHandle = new IntPtr(0);
            try
            {
                ressourceTypeHandle = Marshal.StringToHGlobalUni(ressourceType);
                res = ReadResource(fileName, (IntPtr)resourceId, ressourceTypeHandle);
            }
            finally
            {
                if (ressourceTypeHandle != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ressourceTypeHandle);
                }
            }

            return res;
        }

        public static byte[] ReadResource(string fileName, uint resourceId, uint ressourceType)
        {
            return ReadResource(fileName, (IntPtr)resourceId, (IntPtr)ressourceType);
        }

        /// <summary>
        /// Returns null when the resource does not exist or has size 0; otherwise it returns a copy
        /// of the resource's bytes.
        /// </summary>
        public static byte[] ReadResource(string fileName, IntPtr resourceId, IntPtr ressourceType)
        {
            byte[] result = null;
            IntPtr handle = NativeMethods.LoadLibraryEx(fileName, IntPtr.Zero, NativeMethods.DLL_LOAD_LIBRARY_AS_DATAFILE);
            NativeMethods.HandleResourceResult(handle);
            try
            {
                IntPtr rhandle = NativeMethods.FindResource(handle, resourceId, ressourceType);
                if (IntPtr.Zero != rhandle)
                {
                    int len = NativeMethods.SizeofResource(handle, rhandle);
                    if (0 < len)
                    {
                        IntPtr data = NativeMethods.LoadResource(handle, rhandle);
                        NativeMethods.HandleResourceResult(data);
                        IntPtr stream = NativeMethods.LockResource(data);
                        NativeMethods.HandleResourceResult(stream);
                        result = new byte[len];
                        // The bytes are copied before FreeLibrary, because the locked pointer
                        // refers into the loaded module.
                        Marshal.Copy(stream, result, 0, len);
                    }
                }
            }
            finally
            {
                NativeMethods.FreeLibrary(handle);
            }

            return result;
        }

        /// <summary>
        /// EnumResourceLanguages callback. It stores the language only when the extra parameter is
        /// 1, and it returns true, which continues the enumeration, once any language is known.
        /// With another parameter and no stored language it returns false, which ends the
        /// enumeration.
        /// </summary>
        public static bool HandleResourceLanguageCallBack(IntPtr moduleHandle, IntPtr resourceType, IntPtr name, ushort languageId, IntPtr additionalParam)
        {
            if (IntPtr.Zero != additionalParam && 1 == (int)additionalParam)
            {
                CurrentLanguageId = languageId;
            }

            return -1 != CurrentLanguageId;
        }
    }
}
