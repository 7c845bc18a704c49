using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System.Diagnostics.CodeAnalysis;

namespace Tornetec.Regfree.Utilities
{
	[SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
	internal class PEHeader : IDisposable
	{
		private long fileSize;
        private SafeFileHandle fileHandle;
        private IntPtr fileMapping;
        private IntPtr memoryMappedFileBase;
        private IntPtr baseNTHeaderAddress;

		public PEHeader(string fileName) { Initialize(fileName); }
		~PEHeader() { Dispose(); }

		/// <summary>REturns whether the assembly is a valid PE file.</summary>
		public bool IsValid { get; private set; }
		public NativeMethods.MachineType MachineType { get; private set; }
		// CLR metadata
		public NativeMethods.IMAGE_COR20_HEADER ClrHeader { 
			get { return ReadImageDirectoryEntry<NativeMethods.IMAGE_COR20_HEADER>((int)NativeMethods.ImageDirectoryEntry.COMDESCRIPTOR); }
		}

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		[SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)]
		protected virtual void Dispose(bool disposing)
		{
			DisposeHandle(fileHandle);
            DisposeHandle(fileMapping);
            if (memoryMappedFileBase.ToInt32() != 0)
            {
                NativeMethods.UnmapViewOfFile(memoryMappedFileBase);
			}
		}
		#endregion

		// common dispose methods
		private void DisposeHandle(IntPtr handle)
		{
			if (handle.ToInt32() != 0)
			{
				NativeMethods.CloseHandle(handle);
			}
		}
		private void DisposeHandle(SafeHandle handle)
		{
			if (handle != null && !handle.IsInvalid)
			{
				handle.Dispose();
			}
		}

		// Initializes the PEHeader class
        private void Initialize(string fileName)
		{
            fileHandle = NativeMethods.CreateFile(fileName,
                                       NativeMethods.AccessRights.GENERIC_READ,
                                       NativeMethods.FileShareAccess.FILE_SHARE_READ,
                                       IntPtr.Zero,
                                       NativeMethods.FileCreation.OPEN_EXISTING,
                                       NativeMethods.FileAttributes.FILE_ATTRIBUTE_NORMAL,
                                       IntPtr.Zero);
                                     
            if (fileHandle.IsInvalid)
            {
                return;
            }
            fileMapping = NativeMethods.CreateFileMapping(fileHandle,
                                           IntPtr.Zero,
                                           NativeMethods.FileMapProtection.PageReadonly,
                                           0x0,
                                           0x0,
                                           null);


            if (fileMapping.ToInt32() == 0)
            {
                return;
            }

            memoryMappedFileBase = NativeMethods.MapViewOfFile(fileMapping,
                                                NativeMethods.FileMapAccess.FILE_MAP_READ,
                                                0, 0, 0x0);

            if (memoryMappedFileBase == IntPtr.Zero)
            {
                return;
            }

            if (!NativeMethods.GetFileSizeEx(fileHandle, out fileSize))
            {
                return;
			}

			// check DOS header signature
            // the DOS/REAL MODE part of the header is 64 bytes
			NativeMethods.IMAGE_DOS_HEADER dosHeader = new NativeMethods.IMAGE_DOS_HEADER();
			if (fileSize < Marshal.SizeOf(dosHeader))
			{
                return;
			}

			dosHeader = GetStructure<NativeMethods.IMAGE_DOS_HEADER>(memoryMappedFileBase);
			if (dosHeader.e_magic != (int)NativeMethods.DOSSignature.IMAGE_DOS_SIGNATURE)
			{
				return;
			}

			// the e_lfarlc field represents the offset of the relocation table in the executable
			// the DOS/REAL MODE part of the header is 64 bytes, so this must be at least 64
			// the PE header starts after that
            if (dosHeader.e_lfarlc < 64)
            {
                return;
            }

            // The e_lfanew field of the IMAGE_DOS_HEADER defines the address of the PE header
            // the whole NT header must lie within the file
            if (dosHeader.e_lfanew < 0 ||
                (long)dosHeader.e_lfanew + Marshal.SizeOf(typeof(NativeMethods.IMAGE_NT_HEADERS)) > fileSize)
            {
                return;
            }
            baseNTHeaderAddress = new IntPtr((long)memoryMappedFileBase + dosHeader.e_lfanew);

			NativeMethods.IMAGE_NT_HEADERS ntHeaders =  GetStructure<NativeMethods.IMAGE_NT_HEADERS>(baseNTHeaderAddress);

			// check header signature
			if (ntHeaders.Signature != (uint)NativeMethods.NTSignature.IMAGE_NT_SIGNATURE)
			{
				return;
			}

			switch(ntHeaders.FileHeader.Machine)
			{
				case (UInt16)NativeMethods.MachineType.IMAGE_FILE_MACHINE_I386:
				{
					MachineType = NativeMethods.MachineType.IMAGE_FILE_MACHINE_I386;
					break;
				}
				case (UInt16)NativeMethods.MachineType.IMAGE_FILE_MACHINE_IA64:
				{
					MachineType = NativeMethods.MachineType.IMAGE_FILE_MACHINE_IA64;
					break;
				}
				case (UInt16)NativeMethods.MachineType.IMAGE_FILE_MACHINE_AMD64:
				{
					MachineType = NativeMethods.MachineType.IMAGE_FILE_MACHINE_AMD64;
					break;
				}
				default:
				{
					MachineType = NativeMethods.MachineType.IMAGE_FILE_MACHINE_NONE;
					break;
				}
			}
			IsValid = true;
		}

		private T ReadImageDirectoryEntry<T>(int imageDirectoryIndex) where T : new()
		{
            // returns a default value if the image directory index or the entry is out of bounds
			T ret = new T();

            if (IsValid && memoryMappedFileBase != IntPtr.Zero)
            {
                NativeMethods.IMAGE_NT_HEADERS ntHeaders = GetStructure<NativeMethods.IMAGE_NT_HEADERS>(baseNTHeaderAddress);
                
					if (imageDirectoryIndex < 0 || imageDirectoryIndex >= ntHeaders.OptionalHeader.DataDirectory.Length)
					{
						return ret;
					}
					if (ntHeaders.OptionalHeader.DataDirectory[imageDirectoryIndex].Size == 0)
					{
						return ret;
					}
					uint rva = ntHeaders.OptionalHeader.DataDirectory[imageDirectoryIndex].VirtualAddress;
					if (rva == 0)
					{
						return ret;
					}
					uint fileOffset = RVAToFileOffset(rva);
					if (fileOffset == 0 || (long)fileOffset + Marshal.SizeOf(typeof(T)) > fileSize)
					{
						return ret;
					}
					long baseAdress = (long)memoryMappedFileBase + fileOffset;

					ret = GetStructure<T>(new IntPtr(baseAdress));
            }

			return ret;
		}

		// returns a struct that represents the data in the memory location pointed to by the pointer
		private T GetStructure<T>(IntPtr memory)
		{
			return (T)Marshal.PtrToStructure(memory, typeof(T));
		}

		private uint GetAddressFromRva(uint rva)
		{
			// get the file offset of the RVA
			uint fileOffset = RVAToFileOffset(rva);

            return (uint)memoryMappedFileBase.ToInt32() + fileOffset;
		}

		// returns the file offset that corresponds to the provided RVA
		private uint RVAToFileOffset(uint rva)
		{
			NativeMethods.IMAGE_SECTION_HEADER sectionHeader = new NativeMethods.IMAGE_SECTION_HEADER();

			// size of the IMAGE_SECTION_HEADER structure
			// calculating offsets to the section headers
			int sectionHeaderOffset = 0, sectionHeaderSize = Marshal.SizeOf(sectionHeader);

			// get the offset to the OptionalHeader within the IMAGE_NT_HEADERS struct
			int optionalHeaderOffset = Marshal.OffsetOf(typeof(NativeMethods.IMAGE_NT_HEADERS), "OptionalHeader").ToInt32();

			NativeMethods.IMAGE_NT_HEADERS ntHeaders = GetStructure<NativeMethods.IMAGE_NT_HEADERS>(baseNTHeaderAddress);
			// get the base offset to the first section header
			// this is base NT header + offset to optional header + size of the optional header
			long sectionHeadersBaseOffset = (long)baseNTHeaderAddress + optionalHeaderOffset + ntHeaders.FileHeader.SizeOfOptionalHeader;
			// offset of the first section header within the file
			long sectionHeadersFileOffset = ((long)baseNTHeaderAddress - (long)memoryMappedFileBase) + optionalHeaderOffset + ntHeaders.FileHeader.SizeOfOptionalHeader;

			for (int i = 0; i < ntHeaders.FileHeader.NumberOfSections ; i++)
			{
				if (sectionHeadersFileOffset + sectionHeaderOffset + sectionHeaderSize > fileSize)
				{
					break;
				}
				sectionHeader = GetStructure<NativeMethods.IMAGE_SECTION_HEADER>(new IntPtr(sectionHeadersBaseOffset + sectionHeaderOffset));

                uint bound = sectionHeader.VirtualSize;
				if (bound == 0)
				{
					bound = sectionHeader.SizeOfRawData;
				}
                uint lowerBound = sectionHeader.VirtualAddress;
                uint upperBound = lowerBound + bound;

				if (rva >= lowerBound && rva <=  upperBound)
				{
					return sectionHeader.PointerToRawData + (rva - lowerBound);
				}
				sectionHeaderOffset += sectionHeaderSize;
			}

			return 0;
		}
	}
}
