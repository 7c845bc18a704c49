/*
 * Declares Record as an IDispatch COM interface, so each member call is routed by its dispatch ID:
 * 0 for the field count, 1 for the string field indexer, 2 for the integer field accessors.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
    #region COM INTERFACES

    [ComImport]
    [Guid("000C1093-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Record
    {
        [DispId(0)]
        int FieldCount { [DispId(0)] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; }

        [DispId(1)]
        [IndexerName("StringData")]
        string this[[In] int Field] { [DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [DispId(1)] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] set; }


        /// <summary>
        /// Both accessors share DispId 2 and SpecialName, forming one indexed property,
        /// IntegerData, addressed by field number.
        /// </summary>
        [DispId(2)]
        [SpecialName]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int get_IntegerData([In] int Field);

        [DispId(2)]
        [SpecialName]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void set_IntegerData([In] int Field, int p1);
    }

    #endregion
}
