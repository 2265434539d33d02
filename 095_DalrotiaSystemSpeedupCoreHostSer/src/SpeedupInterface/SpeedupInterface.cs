/*
 * Declares the managed views of COM types for cleaner scans, boot item analysis, filtered item
 * lists and licensing, so .NET code can call the objects behind them and hand callback objects
 * back to them. Every interface is marked ComImport with a fixed IID. None has an InterfaceType
 * attribute, so each is treated as dual and can be bound through its vtable or through IDispatch
 * with the DispIds given. Item properties hand back the shared enums, which cross the boundary as
 * their 32-bit values, and strings travel as BSTRs.
 */
namespace SpeedupInterface
{
    using System;
    using System.Runtime;
    using System.Runtime.Versioning;
    using System.Runtime.InteropServices;

    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Permissions;
    using System.Runtime.Remoting.Lifetime;
    
    
    /// <summary>
    /// Only the numeric values pass across COM, so each member must keep the number the
    /// implementing component expects. Values 0 through 6 are the only named ones; any other number
    /// still arrives, as an unnamed enum value. ICleanerRegistryItem.Root and
    /// IBootOptimizerItem.RegRoot both report through this type.
    /// </summary>
    [Guid("9F6BDBB7-0847-4F0D-92D1-3626BF525A84")]
    public enum CleanerItemRoot : int
    {
        rtHKCR = 0,
        rtHKCU = 1,
        rtHKLM = 2,
        rtHKU = 3,
        rtHKPD = 4,
        rtHKCC = 5,
        rtHKDD = 6,
    }
    
    /// <summary>
    /// Numbering starts at 1, so a Product of 0 from ILicense2 matches no named member and needs
    /// its own handling rather than being read as one of these two.
    /// </summary>
    [Guid("36FA2D4A-AFC4-4D6A-B392-ED8F742FFFD7")]
    public enum License2Product : int
    {
        lpFree = 1,
        lpPro = 2,
    }
    
    /// <summary>
    /// The declaration order of these methods fixes their vtable slots. Reordering them changes
    /// which method a vtable caller reaches, even though the DispIds stay the same.
    /// </summary>
    [Guid("403F138A-E073-421A-86D8-031BB5AF0A28")]
    [ComImport()]
    public interface ICleanerScanCallback
    {
        
        [DispId(201)]
        void OnInitialize();
        
        [DispId(202)]
        void OnNewItem([In()] [MarshalAs(UnmanagedType.Interface)] ICleanerItem item);
        
        /// <summary>
        /// The argument is marked In, so changes the receiver makes to the string are not copied
        /// back to the caller.
        /// </summary>
        [DispId(203)]
        void OnProgress([In()] [MarshalAs(UnmanagedType.BStr)] string location);
        
        [DispId(204)]
        void OnDeinitialize();
    }
    
    /// <summary>
    /// DispIds restart at 201 just as in ICleanerScanCallback. This is allowed because DispIds are
    /// scoped to one interface, and each interface has its own IID.
    /// </summary>
    [Guid("F4D9CFBE-B02E-4623-9660-6CD26156F232")]
    [ComImport()]
    public interface IBootOptimizerAnalyzeCallback
    {
        
        [DispId(201)]
        void OnInitialize();
        
        [DispId(202)]
        void OnNewItem([In()] [MarshalAs(UnmanagedType.Interface)] BootOptimizerItem item);
        
        [DispId(203)]
        void OnDeinitialize();
    }
    
    /// <summary>
    /// DispIds 991 through 998 are reused unchanged by every derived item interface. A late-bound
    /// caller can therefore read these common properties through IDispatch without knowing which
    /// kind of item it holds.
    /// </summary>
    [Guid("22216791-6067-4C55-9DAB-843385AFBA08")]
    [ComImport()]
    public interface ICleanerItem
    {
        
        CleanerItemContent Content
        {
            [DispId(991)]
            get;
        }
        
        string RuleCategory
        {
            [DispId(992)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string RuleSubcategory
        {
            [DispId(993)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Checked is a plain int rather than a marshaled Boolean, so no VARIANT_BOOL conversion
        /// takes place and the caller receives the raw number.
        /// </summary>
        int Checked
        {
            [DispId(994)]
            get;
        }
        
        CleanerItemReason Reason
        {
            [DispId(995)]
            get;
        }
        
        string Warning
        {
            [DispId(996)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Tags
        {
            [DispId(997)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Caption
        {
            [DispId(998)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
    
    /// <summary>
    /// COM interop does not merge inherited members into a derived interface's vtable. The eight
    /// ICleanerItem properties are therefore declared again here, in the same order, to fill the
    /// first slots. Dropping or reordering them would move Filename and every later member to the
    /// wrong slot. The repeated declarations hide the base ones, which is why the same DispIds
    /// appear twice.
    /// </summary>
    [Guid("5D8092F2-300F-4115-80AA-4F1F44EDD1C8")]
    [ComImport()]
    public interface ICleanerFileItem : ICleanerItem
    {
        
        CleanerItemContent Content
        {
            [DispId(991)]
            get;
        }
        
        string RuleCategory
        {
            [DispId(992)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string RuleSubcategory
        {
            [DispId(993)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        int Checked
        {
            [DispId(994)]
            get;
        }
        
        CleanerItemReason Reason
        {
            [DispId(995)]
            get;
        }
        
        string Warning
        {
            [DispId(996)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Tags
        {
            [DispId(997)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Caption
        {
            [DispId(998)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Filename
        {
            [DispId(301)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The getter and setter share DispId 301 because IDispatch tells a property get from a
            // put by its invoke flags, not by the id.
            [DispId(301)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        long Size
        {
            [DispId(302)]
            get;
            [DispId(302)]
            [param: In()]
            set;
        }
        
        int Attributes
        {
            [DispId(303)]
            get;
            [DispId(303)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// The three time properties are raw 64-bit integers passed by value. No DateTime
        /// conversion happens here, so callers must interpret the number themselves.
        /// </summary>
        long CreatedTime
        {
            [DispId(304)]
            get;
            [DispId(304)]
            [param: In()]
            set;
        }
        
        long ModifiedTime
        {
            [DispId(305)]
            get;
            [DispId(305)]
            [param: In()]
            set;
        }
        
        long AccessedTime
        {
            [DispId(306)]
            get;
            [DispId(306)]
            [param: In()]
            set;
        }
        
        int Flags
        {
            [DispId(307)]
            get;
            [DispId(307)]
            [param: In()]
            set;
        }
    }
    
    /// <summary>
    /// The same redeclaration rule as ICleanerFileItem applies: the common properties come first,
    /// in base order. Unlike the file item, the members from DispId 301 on have getters only, so
    /// these values cannot be written through this interface.
    /// </summary>
    [Guid("A6B2DF88-1D57-437C-8DBE-872D2946E459")]
    [ComImport()]
    public interface ICleanerDatabaseItem : ICleanerItem
    {
        
        CleanerItemContent Content
        {
            [DispId(991)]
            get;
        }
        
        string RuleCategory
        {
            [DispId(992)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string RuleSubcategory
        {
            [DispId(993)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        int Checked
        {
            [DispId(994)]
            get;
        }
        
        CleanerItemReason Reason
        {
            [DispId(995)]
            get;
        }
        
        string Warning
        {
            [DispId(996)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Tags
        {
            [DispId(997)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Caption
        {
            [DispId(998)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// DispIds from 301 on are numbered separately in each derived interface. For example, 301
        /// is Filename on the file item but Database here, so late-bound code must know which
        /// interface it is calling.
        /// </summary>
        string Database
        {
            [DispId(301)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Query
        {
            [DispId(302)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        CleanerItemFormat Format
        {
            [DispId(303)]
            get;
        }
        
        string Value
        {
            [DispId(304)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Flags is DispId 305 here but 307 on ICleanerFileItem, so a caller reading flags by
        /// DispId cannot use one number for both item kinds.
        /// </summary>
        int Flags
        {
            [DispId(305)]
            get;
        }
    }
    
    /// <summary>
    /// The eight base properties are repeated in base order to keep the vtable layout, and the
    /// read-only members numbered from 301 follow them.
    /// </summary>
    [Guid("33E3BEFE-44EA-45F6-9F4C-F58034975E26")]
    [ComImport()]
    public interface ICleanerRegistryItem : ICleanerItem
    {
        
        CleanerItemContent Content
        {
            [DispId(991)]
            get;
        }
        
        string RuleCategory
        {
            [DispId(992)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string RuleSubcategory
        {
            [DispId(993)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        int Checked
        {
            [DispId(994)]
            get;
        }
        
        CleanerItemReason Reason
        {
            [DispId(995)]
            get;
        }
        
        string Warning
        {
            [DispId(996)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Tags
        {
            [DispId(997)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Caption
        {
            [DispId(998)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        CleanerItemRoot Root
        {
            [DispId(301)]
            get;
        }
        
        string Path
        {
            [DispId(302)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Key
        {
            [DispId(303)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Value
        {
            [DispId(304)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string item
        {
            [DispId(305)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        int Attributes
        {
            [DispId(306)]
            get;
        }
    }
    
    /// <summary>
    /// This interface stands alone rather than deriving from ICleanerItem, so it uses its own
    /// DispIds 201 through 217 and shares none of the 991 to 998 numbers. Its Reg members match the
    /// registry item's Root, Path, Key, Value, item and Attributes in type but are numbered
    /// separately.
    /// </summary>
    [Guid("50E33E19-ED20-4C5D-9CBD-7E092650617A")]
    [ComImport()]
    public interface IBootOptimizerItem
    {
        
        string Title
        {
            [DispId(201)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Description
        {
            [DispId(202)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string location
        {
            [DispId(203)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Publisher
        {
            [DispId(204)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        int Flags
        {
            [DispId(205)]
            get;
        }
        
        int Advice
        {
            [DispId(206)]
            get;
        }
        
        int Type
        {
            [DispId(207)]
            get;
        }
        
        int Tag
        {
            [DispId(208)]
            get;
        }
        
        CleanerItemRoot RegRoot
        {
            [DispId(209)]
            get;
        }
        
        string RegPath
        {
            [DispId(210)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string RegKey
        {
            [DispId(211)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string RegValue
        {
            [DispId(212)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string RegItem
        {
            [DispId(213)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        int RegAttributes
        {
            [DispId(214)]
            get;
        }
        
        string GroupTitle
        {
            [DispId(215)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        int GroupId
        {
            [DispId(216)]
            get;
        }
        
        /// <summary>
        /// Like Checked on cleaner items, Important is a plain int with no Boolean marshaling.
        /// </summary>
        int Important
        {
            [DispId(217)]
            get;
        }
    }
    
    /// <summary>
    /// GetFirstItem and GetNextItem take no position argument, so any position used to walk the
    /// list is held inside the object. Two walks over the same instance therefore share that state.
    /// </summary>
    [Guid("7492A677-C080-43D6-851C-D8CE9162FDFE")]
    [ComImport()]
    public interface IFilterItemsList
    {
        
        /// <summary>
        /// AddItem takes the base ICleanerItem, so file, database and registry items can all be
        /// added through this one call.
        /// </summary>
        [DispId(101)]
        void AddItem([In()] [MarshalAs(UnmanagedType.Interface)] ICleanerItem item);
        
        [DispId(102)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ICleanerItem GetFirstItem();
        
        [DispId(103)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ICleanerItem GetNextItem();
    }
    
    /// <summary>
    /// Every property is read-only, and state changes go through Activate, Validate, Remove and
    /// Update. Their int results are ordinary return values. A failing HRESULT from any of these
    /// calls is still turned into an exception by the interop layer, because signatures are not
    /// preserved by default.
    /// </summary>
    [Guid("1C654B6B-4CB8-481C-94E9-8E26FB3790A5")]
    [ComImport()]
    public interface ILicense2
    {
        
        int Available
        {
            [DispId(201)]
            get;
        }
        
        string Code
        {
            [DispId(202)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Email
        {
            [DispId(203)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string Serial
        {
            [DispId(204)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        License2Product Product
        {
            [DispId(205)]
            get;
        }
        
        /// <summary>
        /// Expiration is a raw 64-bit integer with no conversion applied here.
        /// </summary>
        long Expiration
        {
            [DispId(206)]
            get;
        }
        
        string LastError
        {
            [DispId(207)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string LastReferer
        {
            [DispId(208)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Both arguments are marshaled as In BSTRs, so nothing written to them on the native side
        /// comes back to the caller.
        /// </summary>
        [DispId(209)]
        int Activate([In()] [MarshalAs(UnmanagedType.BStr)] string Email, [In()] [MarshalAs(UnmanagedType.BStr)] string Code);
        
        [DispId(210)]
        int Validate();
        
        [DispId(211)]
        int Remove();
        
        [DispId(212)]
        int Update([In()] [MarshalAs(UnmanagedType.BStr)] string Serial);
    }
}
