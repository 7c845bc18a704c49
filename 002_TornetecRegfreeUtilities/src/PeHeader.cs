/*
 * Maps an executable file read-only into memory and reads its headers to report whether it is a
 * usable x86 or x64 image, whether its code size is zero, whether it is large-address-aware, and
 * its managed runtime header. The constructor opens the file, creates a mapping and a view, and
 * walks the DOS and NT headers, stopping at the first failed check with IsValid left false. Each
 * header read is preceded by a bounds check against the file size. ClrHeader reads the live view
 * on every access, so it must be used before Dispose releases the handle, mapping and view.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Tornetec.Regfree.Utilities
{
    internal class PeHeader : IDisposable
    {
        /// <summary>
        /// Byte length of the file, filled by GetFileSizeEx. Every bounds check compares against
        /// it, and it stays 0 if Initialize stops earlier, so then no range fits.
        /// </summary>
        private long fileSize;
        private SafeFileHandle fileHandle;
        /// <summary>
        /// Raw mapping handle, closed by DisposeHandle only when non-zero, so a failed
        /// CreateFileMapping needs no cleanup.
        /// </summary>
        private IntPtr fileMapping;
        /// <summary>
        /// Start address of the mapped view. Every header address is this base plus a file offset,
        /// and IsInFile turns addresses back into offsets by subtracting it.
        /// </summary>
        private IntPtr memoryMappedFileBase;
        /// <summary>
        /// Address of the NT headers, which is the base plus the DOS header's e_lfanew; it is set
        /// only after that range is known to lie in the file.
        /// </summary>
        private IntPtr baseNtHeaderAddress;
        /// <summary>
        /// Makes the release steps run once, whether reached from Dispose or from the finalizer.
        /// </summary>
        private bool disposed;

        public PeHeader(string fileName)
        {
            this.Initialize(fileName);
        }

        /// <summary>
        /// Releases the native file resources if Dispose was never called; Dispose suppresses this.
        /// </summary>
        ~PeHeader()
        {
            this.Dispose(false);
        }

        public bool IsValid { get; private set; }

        public NativeMethods.MachineType MachineType { get; private set; }

        /// <summary>
        /// Yields an all-default structure when the image is not valid, has no managed runtime
        /// directory entry, or the entry points outside the file.
        /// </summary>
        public NativeMethods.IMAGE_COR20_HEADER ClrHeader
        {
            get
            {
                return this.ReadImageDirectoryEntry<NativeMethods.IMAGE_COR20_HEADER>(
                   (int)NativeMethods.IMAGE_DIRECTORY.IMAGE_DIRECTORY_ENTRY_COM_DESCRIPTOR);
            }
        }

        /// <summary>
        /// Set from the Characteristics flag of the file header after the machine switch, so it is
        /// filled even when the machine type made IsValid false.
        /// </summary>
        public bool IsLargeAddressAware { get; set; }

        /// <summary>
        /// True when the optional header reports a SizeOfCode of zero. It stays false if the
        /// headers of the detected width would run past the end of the file.
        /// </summary>
        public bool HasNoExecutionCode { get; set; }

        /// <summary>
        /// Each check returns early on failure, leaving IsValid false and MachineType at its
        /// default. Whatever was opened before that point stays held until Dispose.
        /// </summary>
        private void Initialize(string fileName)
        {
            // Create a handle to the file on disk
            this.fileHandle = NativeMethods.CreateFile(
                fileName,
                NativeMethods.AccessRights.GENERIC_READ,
                NativeMethods.FileShareAccess.FILE_SHARE_READ,
                IntPtr.Zero,
                NativeMethods.FileCreation.OPEN_EXISTING,
                NativeMethods.FileAttributes.FILE_ATTRIBUTE_NORMAL,
                IntPtr.Zero);

            if (this.fileHandle.IsInvalid)
            {
                return;
            }

            // Create a file mapping for the handle previously opened
            this.fileMapping = NativeMethods.CreateFileMapping(
                this.fileHandle,
                IntPtr.Zero,
                NativeMethods.FileMapProtection.PageReadonly,
                0,
                0,
                null);

            // Sanity check, if the fileMapping is zero, we're in trouble.
            if (this.fileMapping == IntPtr.Zero)
            {
                return;
            }

            // Create a memory-mapped view of the file, so we can read it in chuncks
            this.memoryMappedFileBase = NativeMethods.MapViewOfFile(
                this.fileMapping,
                NativeMethods.FileMapAccess.FILE_MAP_READ,
                0,
                0,
                UIntPtr.Zero);

            // Makes no sense to proceed any further if we couldn't map the file into our
            // memory space, bail out at this point ...
            if (this.memoryMappedFileBase == IntPtr.Zero)
            {
                return;
            }

            // As we don't want to go out of bounds and optain the file size, here it goes ...
            if (!NativeMethods.GetFileSizeEx(this.fileHandle, out this.fileSize))
            {
                return;
            }

            // As we are about to check some magic numbers of the file we are examining we start
            // with the DOS-Header
            var dosHeader = NativeMethods.IMAGE_DOS_HEADER.NullValue;
            // A file shorter than a DOS header is rejected before the first GetStructure, so no
            // read goes past the file's end.
            if (this.fileSize < Marshal.SizeOf(dosHeader))
            {
                return;
            }

            // Get DOS-Header and check the magic number, 0x5A4D is 'MZ' little endian ...
            dosHeader = this.GetStructure<NativeMethods.IMAGE_DOS_HEADER>(this.memoryMappedFileBase);
            if (dosHeader.e_magic != 0x5A4D)
            {
                return;
            }

            // Also check the DOS-Header's e_lfarlc member, mandatory for a PE/EXE
            // Do not check for exact 64, some PE/Exe do have different values ...
            if (dosHeader.e_lfarlc < 64)
            {
                return;
            }

            // The NT-Headers must lie completely within the file
            if (!this.IsInFile((long)dosHeader.e_lfanew, Marshal.SizeOf(typeof(NativeMethods.IMAGE_NT_HEADERS))))
            {
                return;
            }

            // Check the NT-Headers's signature acquiring it from the base address discovered by using the DOS-Header
            this.baseNtHeaderAddress = new IntPtr((long)this.memoryMappedFileBase + dosHeader.e_lfanew);
            var ntHeader = this.GetStructure<NativeMethods.IMAGE_NT_HEADERS>(this.baseNtHeaderAddress);

            if (ntHeader.Signature != 0x00004550)
            {
                return;
            }

            this.IsValid = true;

            // Only I386 and AMD64 keep IsValid true. IA64 is recorded but rejected, and any other
            // machine becomes IMAGE_FILE_MACHINE_NONE.
            switch (ntHeader.FileHeader.Machine)
            {
                case NativeMethods.MachineType.IMAGE_FILE_MACHINE_I386:
                    this.MachineType = NativeMethods.MachineType.IMAGE_FILE_MACHINE_I386;
                    break;
                case NativeMethods.MachineType.IMAGE_FILE_MACHINE_AMD64:
                    this.MachineType = NativeMethods.MachineType.IMAGE_FILE_MACHINE_AMD64;
                    break;
                case NativeMethods.MachineType.IMAGE_FILE_MACHINE_IA64:
                    this.IsValid = false;
                    this.MachineType = NativeMethods.MachineType.IMAGE_FILE_MACHINE_IA64;
                    break;

                default:
                    this.IsValid = false;
                    this.MachineType = NativeMethods.MachineType.IMAGE_FILE_MACHINE_NONE;
                    break;
            }

            var ntHeaders = this.GetStructure<NativeMethods.IMAGE_NT_HEADERS>(this.baseNtHeaderAddress);

            // The optional header magic picks the 32-bit layout for 0x10b and the 64-bit layout
            // for 0x20b, because the two structures differ in size. Any other value leaves
            // HasNoExecutionCode false.
            if (ntHeaders.OptionaleHeader.Magic == 0x10b)
            {
                if (this.IsInFile(this.baseNtHeaderAddress, Marshal.SizeOf(typeof(NativeMethods.IMAGE_NT_HEADERS32))))
                {
                    var headers32 = this.GetStructure<NativeMethods.IMAGE_NT_HEADERS32>(this.baseNtHeaderAddress);
                    this.HasNoExecutionCode = headers32.OptionalHeader.SizeOfCode == 0;
                }
            }
            else if (ntHeaders.OptionaleHeader.Magic == 0x20b)
            {
                if (this.IsInFile(this.baseNtHeaderAddress, Marshal.SizeOf(typeof(NativeMethods.IMAGE_NT_HEADERS64))))
                {
                    var headers64 = this.GetStructure<NativeMethods.IMAGE_NT_HEADERS64>(this.baseNtHeaderAddress);
                    this.HasNoExecutionCode = headers64.OptionalHeader.SizeOfCode == 0;
                }
            }

            this.IsLargeAddressAware = (ntHeader.FileHeader.Characteristics & (UInt16)NativeMethods.ImageFileAlignment.IMAGE_FILE_LARGE_ADDRESS_AWARE) != 0;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted: the same native resources are released from Dispose
        /// and from the finalizer.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                DisposeHandle(this.fileHandle);
                DisposeHandle(this.fileMapping);
                if (this.memoryMappedFileBase != IntPtr.Zero)
                {
                    // As of Win32/Interop/MSDN documentation the return value ist mostly ignored.
                    NativeMethods.UnmapViewOfFile(this.memoryMappedFileBase);
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Closes a raw Win32 handle such as the file mapping; zero means it was never created.
        /// </summary>
        private static void DisposeHandle(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                // As of MSDN/Win32SDK the return value ist mostly ignored ...
                NativeMethods.CloseHandle(handle);
            }
        }

        /// <summary>
        /// Disposes the file handle only when it exists and is valid, so a failed CreateFile is
        /// skipped.
        /// </summary>
        private static void DisposeHandle(SafeHandle handle)
        {
            if (handle != null && !handle.IsInvalid)
            {
                handle.Dispose();
            }
        }

        /// <summary>
        /// Reads the structure T that the given data directory entry points to. Every failed check
        /// returns a freshly constructed T, so callers get default values rather than an exception,
        /// except when the optional header magic is unknown.
        /// </summary>
        private T ReadImageDirectoryEntry<T>(int imageDirectoryIndex) where T : new()
        {
            var structure = new T();
            if (this.IsValid && this.memoryMappedFileBase != IntPtr.Zero)
            {
                UInt32 rawOffset;

                // We have to discover the Optional Header's Magic first to
                // find out which machine type we are dealing with
                var ntHeaders = this.GetStructure<NativeMethods.IMAGE_NT_HEADERS>(this.baseNtHeaderAddress);

                IntPtr addressOfCLRStructureDirectoryEntry;
                if (ntHeaders.OptionaleHeader.Magic == 0x10b)
                {
                    // Get a x86 bit style structure
                    if (!this.IsInFile(this.baseNtHeaderAddress, Marshal.SizeOf(typeof(NativeMethods.IMAGE_NT_HEADERS32))))
                    {
                        return structure;
                    }

                    var headers32 = this.GetStructure<NativeMethods.IMAGE_NT_HEADERS32>(this.baseNtHeaderAddress);

                    // A zero size or a zero address in the data directory means the image has no
                    // such entry.
                    if (headers32.OptionalHeader.DataDirectory[imageDirectoryIndex].Size == 0)
                    {
                        return structure;
                    }

                    rawOffset = headers32.OptionalHeader.DataDirectory[imageDirectoryIndex].VirtualAddress;
                    if (rawOffset == 0)
                    {
                        return structure;
                    }
                }
                else if (ntHeaders.OptionaleHeader.Magic == 0x20b)
                {
                    // Get a x64 bit style structure
                    if (!this.IsInFile(this.baseNtHeaderAddress, Marshal.SizeOf(typeof(NativeMethods.IMAGE_NT_HEADERS64))))
                    {
                        return structure;
                    }

                    var headers64 = this.GetStructure<NativeMethods.IMAGE_NT_HEADERS64>(this.baseNtHeaderAddress);

                    if (headers64.OptionalHeader.DataDirectory[imageDirectoryIndex].Size == 0)
                    {
                        return structure;
                    }

                    rawOffset = headers64.OptionalHeader.DataDirectory[imageDirectoryIndex].VirtualAddress;
                    if (rawOffset == 0)
                    {
                        return structure;
                    }
                }
                else
                {
                    throw new NotSupportedException("Platform type of the assembly is not supported.");
                }

                // The directory holds a relative virtual address, which must be turned into a
                // position in the file view before it can be read.
                addressOfCLRStructureDirectoryEntry = this.GetAddressFromRva(rawOffset);
                // A failed conversion yields IntPtr.Zero, whose offset from the view base is
                // negative, so this check rejects it as well.
                if (!this.IsInFile(addressOfCLRStructureDirectoryEntry, Marshal.SizeOf(typeof(T))))
                {
                    return structure;
                }

                structure = this.GetStructure<T>(addressOfCLRStructureDirectoryEntry);
            }

            return structure;
        }

        /// <summary>
        /// Copies the bytes at the address into a new T. Callers must bounds-check first, because
        /// nothing here does.
        /// </summary>
        private T GetStructure<T>(IntPtr memory)
        {
            return (T)Marshal.PtrToStructure(memory, typeof(T));
        }

        private bool IsInFile(IntPtr address, int size)
        {
            return this.IsInFile(address.ToInt64() - this.memoryMappedFileBase.ToInt64(), size);
        }

        private bool IsInFile(long offset, int size)
        {
            // Accepts a range only if it starts at or after 0 and ends at or before the file's
            // end. With a 1024-byte file and a size of 248, offsets 0 through 776 pass.
            return offset >= 0 && size >= 0 && offset <= this.fileSize - size;
        }

        private IntPtr GetAddressFromRva(UInt32 rva)
        {
            // Now we calculate the address where the rva resides ...
            var fileOffset = this.RvaToFileOffset(rva);
            // Returns IntPtr.Zero when no section holds the rva (offset 0) or the computed file
            // offset lies past the file size.
            if (fileOffset == 0 || fileOffset > this.fileSize)
            {
                return IntPtr.Zero;
            }

            return (IntPtr)this.memoryMappedFileBase + (Int32)fileOffset;
        }

        // After reading ECMA - 335's chapter 24.1.2 to get to know what all the rva and directory entry stuff is about 
        // one can see that jumping between the different memory spaces is imperative while accessing managed assemblies. 
        // This illustrates the more general problem of the differences between the logical layout in memory 
        // and the physical layout on disk and the Relative Virtual Addressing employed ...
        private UInt32 RvaToFileOffset(UInt32 rva)
        {
            // offset steps through the section table one IMAGE_SECTION_HEADER at a time. A result
            // of 0 means that no section contains the address, or that the table runs past the
            // file.
            var offset = 0;

            var structure = NativeMethods.IMAGE_SECTION_HEADER.NullValue;
            var elementSize = Marshal.SizeOf(structure);
            int offsetOfOptionalHeaderField;

            // The section table follows the optional header, so where it starts depends on where
            // OptionalHeader sits in the 32- or 64-bit NT header structure.
            // ReadImageDirectoryEntry calls this only for valid images, which are always I386 or
            // AMD64.
            if (this.MachineType == NativeMethods.MachineType.IMAGE_FILE_MACHINE_I386)
            {
                // offset where in  IMAGE_NT_HEADERS32 the optional header field can be found
                offsetOfOptionalHeaderField = Marshal.OffsetOf(typeof(NativeMethods.IMAGE_NT_HEADERS32), "OptionalHeader").ToInt32();
            }
            else if (this.MachineType == NativeMethods.MachineType.IMAGE_FILE_MACHINE_AMD64)
            {
                // offset where in  IMAGE_NT_HEADERS64 the optional header field can be found
                offsetOfOptionalHeaderField = Marshal.OffsetOf(typeof(NativeMethods.IMAGE_NT_HEADERS64), "OptionalHeader").ToInt32();
            }
            else
            {
                throw new NotSupportedException("Platform type of the assembly is not supported.");
            }

            // Section headers begin at the NT header address, plus the OptionalHeader field
            // offset, plus the SizeOfOptionalHeader value from the file header rather than the
            // structure's own size.
            var ntHeader = this.GetStructure<NativeMethods.IMAGE_NT_HEADERS>(this.baseNtHeaderAddress);

            // The SectionHeaders near the end of the NT headers
            var sectionHeaderOffset =
                IntPtr.Add(
                    IntPtr.Add(
                        this.baseNtHeaderAddress,
                        offsetOfOptionalHeaderField),
                    (int)ntHeader.FileHeader.SizeOfOptionalHeader).ToInt64();

            for (var i = 0; i < ntHeader.FileHeader.NumberOfSections; i++)
            {
                if (!this.IsInFile(sectionHeaderOffset + offset - this.memoryMappedFileBase.ToInt64(), elementSize))
                {
                    return 0;
                }

                var section = this.GetStructure<NativeMethods.IMAGE_SECTION_HEADER>(new IntPtr(sectionHeaderOffset + offset));

                var size = section.VirtualSize;
                // A VirtualSize of zero falls back to SizeOfRawData, so the section still has an
                // extent to match against.
                if (size == 0)
                {
                    size = section.SizeOfRawData;
                }

                var start = section.VirtualAddress;
                var stop = start + size;

                // The upper bound is exclusive; e.g. a section at VirtualAddress 0x2000 with size
                // 0x1000 matches rvas 0x2000 through 0x2FFF.
                if ((rva >= start) && (rva < stop))
                {
                    // The address keeps its distance from the section start in the file: rva
                    // 0x2010 in a section at 0x2000 whose raw data starts at 0x400 gives offset
                    // 0x410.
                    return section.PointerToRawData + (rva - start);
                }

                offset += elementSize;
            }

            return 0;
        }
    }
}
