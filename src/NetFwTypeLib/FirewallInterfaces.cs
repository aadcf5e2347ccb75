// ReSharper disable All

namespace NetFwTypeLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Late-bound dispatch interface for the firewall policy. TypeIdentifier makes this local
    /// declaration type-equivalent to the type library's interface, so only the members declared
    /// here can be called.
    /// </summary>
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwPolicy2
    {
        /// <summary>
        /// Each DispId must match the COM dispatch ID, because calls are dispatched by ID rather
        /// than by name.
        /// </summary>
        [DispId(7)]
        INetFwRules Rules { [DispId(7), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// A subset of the firewall rule properties. A rule's Name is the key that INetFwRules.Remove
    /// and Item look it up by.
    /// </summary>
    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwRule
    {
        [DispId(1)]
        string Name
        {
            [DispId(1), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] set;
        }

        [DispId(2)]
        string Description
        {
            [DispId(2), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] set;
        }

        [DispId(11)]
        NET_FW_RULE_DIRECTION_ Direction
        {
            [DispId(11), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(11), MethodImpl(MethodImplOptions.InternalCall)] set;
        }

        /// <summary>
        /// Interface types are passed as a BStr string rather than as an enum.
        /// </summary>
        [DispId(13)]
        string InterfaceTypes
        {
            [DispId(13), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(13), MethodImpl(MethodImplOptions.InternalCall)] set;
        }

        [DispId(14)]
        bool Enabled
        {
            [DispId(14), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(14), MethodImpl(MethodImplOptions.InternalCall)] set;
        }

        [DispId(18)]
        NET_FW_ACTION_ Action
        {
            [DispId(18), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(18), MethodImpl(MethodImplOptions.InternalCall)] set;
        }
    }

    /// <summary>
    /// Deriving from IEnumerable lets code walk the rule collection with foreach.
    /// </summary>
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwRules : System.Collections.IEnumerable
    {
        [DispId(2)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwRule rule);

        [DispId(3)]
        void Remove([In, MarshalAs(UnmanagedType.BStr)] string Name);

        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetFwRule Item([In, MarshalAs(UnmanagedType.BStr)] string Name);
    }

    /// <summary>
    /// The numeric values must stay as declared, because they are passed to COM unchanged.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3,
    }

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_
    {
        /// <summary>
        /// Block is zero, so a default-initialized NET_FW_ACTION_ means block.
        /// </summary>
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1,
        NET_FW_ACTION_MAX = 2,
    }
}
