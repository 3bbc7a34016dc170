/*
 * Defines printer, pen and port status codes, plus the Status and PenStatus structs that a native
 * status call fills in. FPPStatus keeps one Status and offers SetUp and Refresh, which call the
 * SetUp(bool) overload with false and true. Module declares the kernel32 and fppdevice imports
 * used to open, read, write and close a device, enumerate ports, query status and manage global
 * memory.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace fppstatus
{
    /// <summary>
    /// These are int-backed enums with explicit values, so a code stored by native code maps
    /// directly to a member, with zero meaning idle.
    /// </summary>
    public enum PrinterStatusEnum { 
        PRINTER_STATUS_DRYING = 7, 
        PRINTER_STATUS_FORM_FEED_NEEDED = 6, 
        PRINTER_STATUS_CANCELING_JOB = 5, 
        PRINTER_STATUS_PRINTING_JOB = 4, 
        PRINTER_STATUS_TURNING_OFF = 3, 
        PRINTER_STATUS_JOB_RECEIVED = 2, 
        PRINTER_STATUS_IS_BUSY = 1, 
        PRINTER_STATUS_IDLE = 0 
    }

    public enum PenStatusEnum { 
        PEN_FAIL = 3, 
        PEN_INCORRECT = 2, 
        PEN_MISINSTALLED = 1, 
        PEN_OK = 0 
    }

    public enum IOStatusEnum { 
        IO_STATUS_PRINTING_PORT_UNKNOWN = 3, 
        IO_STATUS_PRINTING_USB = 2, 
        IO_STATUS_PRINTING_PARALLEL = 1, 
        IO_STATUS_IDLE = 0 
    }

    /// <summary>
    /// Status embeds this struct inline for each pen, so its field order and sizes are part of the
    /// layout passed to native code.
    /// </summary>
    public struct PenStatus
    {
        public bool pin_info_valid;
        public bool ink_level_valid;
        public bool black_pin;
        public bool color_pin;
        public bool photo_pin;

        public PenStatusEnum status;

        public bool alignment_needed;
        public bool confused;
        public byte ink_level;
    }

    /// <summary>
    /// GetDeviceStatus receives a pointer to this struct, so native code reads and writes its
    /// memory directly; reordering, adding or resizing fields changes what that code sees.
    /// </summary>
    public struct Status
    {
        public bool status_valid;
        public bool lid_open;
        public bool formfeed_needed;

        public IOStatusEnum io_status;

        public PrinterStatusEnum status;

        public PenStatus pen0;
        public PenStatus pen1;

        public int BlackPercent;
        public int CyanPercent;
        public int MagentaPercent;
        public int YellowPercent;

        public int PhotoCyanPercent;
        public int PhotoMagentaPercent;
        public int PhotoBlackPercent;

        public int BlackDropLevel1;
        public int BlackDropLevel2;
        public int BlackDropLevel3;

        public int ColorDropLevel1;
        public int ColorDropLevel2;
        public int ColorDropLevel3;

        public int BlackDropCount;
        public int CyanDropCount;
        public int MagentaDropCount;
        public int YellowDropCount;

        public int PhotoCyanDropCount;
        public int PhotoMagentaDropCount;
        public int PhotoBlackDropCount;
    }

    public partial class FPPStatus
    {
        /// <summary>
        /// A new Status is all zeros, so until it is filled, status_valid is false and every enum
        /// field reads as its zero member, such as PRINTER_STATUS_IDLE and PEN_OK.
        /// </summary>
        public Status status = new Status();

        /// <summary>
        /// Asks for a one-byte boolean whenever this result is marshalled to native code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetUp()
        {
            return SetUp(false);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Refresh()
        {
            // Refresh differs from SetUp only in passing true to the shared overload.
            return SetUp(true);
        }
    }
}

/// <summary>
/// All methods here are raw native entry points taking unmanaged pointers, so callers need unsafe
/// code and must keep buffers fixed during each call.
/// </summary>
internal unsafe class Module
{
    [DllImport("kernel32")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute, MethodImplAttribute(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void Sleep(uint milliseconds);
    
    /// <summary>
    /// On return, transferred holds the number of bytes that were actually written.
    /// </summary>
    [DllImport("fppdevice")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute, MethodImplAttribute(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int WriteDevice(void* device, byte* buffer, uint size, uint* transferred);
    
    [DllImport("fppdevice")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute, MethodImplAttribute(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int ReadDevice(void* device, byte* buffer, uint size, uint* transferred);
    
    [DllImport("fppdevice")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute, MethodImplAttribute(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void CloseDevice(void* device);
    
    /// <summary>
    /// The pointer must refer to fixed or stack memory, because native code writes into the struct
    /// through it.
    /// </summary>
    [DllImport("fppdevice")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute, MethodImplAttribute(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint GetDeviceStatus(void* device, fppstatus.Status* status);
    
    /// <summary>
    /// The opened handle is written through the device pointer, and port is passed as a raw byte
    /// string.
    /// </summary>
    [DllImport("fppdevice")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute, MethodImplAttribute(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int OpenDevice(void** device, sbyte* port);
    
    /// <summary>
    /// Win32 GlobalFree returns null on success and returns the handle it was given on failure.
    /// </summary>
    [DllImport("kernel32")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute, MethodImplAttribute(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void* GlobalFree(void* memory);
    
    [DllImport("fppdevice")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute, MethodImplAttribute(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int EnumDevicePorts(ALL_PORT* ports);
    
    /// <summary>
    /// Win32 GlobalAlloc returns null when the allocation fails.
    /// </summary>
    [DllImport("kernel32")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute, MethodImplAttribute(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void* GlobalAlloc(uint flags, uint bytes);
}
