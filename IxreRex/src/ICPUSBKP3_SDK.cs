/*
 * Declares the native entry points of ICPUSBKP3.dll, a USB key library: starting and stopping its
 * monitor service, setting and reading license strings, reading hardware info and error text,
 * reading, writing and clearing the key's user memory, and fifteen numbered user functions. Each
 * member is a static extern method that P/Invoke binds on first call, so a missing DLL surfaces as
 * DllNotFoundException only at that moment. The class keeps no state and enforces no call order;
 * every method hands back the native Int32 result unchanged.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace IxreRex
{
    /// <summary>
    /// All imports use default DllImport settings, so char[] parameters are marshaled with the ANSI
    /// character set, meaning one byte per character on the native side, and [Out] arrays are
    /// copied back into the caller's array after the call. None of the char[] or byte[] buffers
    /// carries a length argument except the user-data pair, so callers must allocate every buffer
    /// beforehand at the size the native side writes. The class has an implicit public constructor,
    /// but nothing here needs an instance.
    /// </summary>
    public class ICPUSBKP3_SDK
    {
        // Start Monitor service
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 ICPKPStart();


        // Stop Monitor service
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 ICPKPStop();


        // Setup License Key.
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 ICPKPSetLic(
          [In]          char[] KPSC,
          [In]          char[] KPLic
        );


        // Get "Hardware License String" and "Encryped Serial Number String".
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 ICPKPGetLic(
          [Out]         char[] KPSC,
          [Out]         byte[] KPLic,
          ref           UInt32 RetCode
        );


        // Get Hardware Information of the USB Key.
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 ICPKPGetHWInfo(
          [Out]         char[] KPFWVer,
          [Out]         char[] KPSN
        );


        // Get error message of fail api function at running.
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 ICPKPGetErrMsg(
          byte KPErrCode,
          [Out]         char[] KPErrMsg
        );


        // Write data to the memory in USB Key. (<=256 Bytes)
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 ICPKP_SetUserData(
           UInt32 AccCode,
           [In]          byte[] pUserData,
           UInt16 DataLen,
           byte LockFlag
        );


        // Read data from the memory in USB Key. (<=256 Bytes)
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 ICPKP_GetUserData(
           UInt32 AccCode,
           [Out]         byte[] pUserData,
           ref           UInt16 DataLen,
           ref           byte LockFlag,
           ref           UInt32 RetCode
        );


        // Clear the memory in USB Key then set to 0.
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 ICPKP_ResetUserData();



        /// <summary>
        /// Both arguments are passed by reference as pointers to 32-bit values, so the native side
        /// can read and overwrite each one; callers must pass initialized variables.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc01(
          ref           UInt32 Par1,
          ref           UInt32 Par2
        );
        /// <summary>
        /// Takes one 32-bit input by value and three by reference; UserFunc03 through 06 and 11
        /// through 15 share this exact signature.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc02(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3,
          ref           UInt32 Par4
        );
        /// <summary>
        /// Same shape as UserFunc02: Par1 is copied in, while Par2 to Par4 can be read and changed
        /// by the native side.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc03(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3,
          ref           UInt32 Par4
        );
        /// <summary>
        /// The by-ref parameters must hold valid starting values, because C# requires ref arguments
        /// to be definitely assigned before the call.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc04(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3,
          ref           UInt32 Par4
        );
        /// <summary>
        /// Its result comes back both through the Int32 return and through whatever the native side
        /// writes into Par2 to Par4.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc05(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3,
          ref           UInt32 Par4
        );
        /// <summary>
        /// Same four-parameter shape as UserFunc02, so callers can share one wrapper delegate type
        /// across these imports.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc06(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3,
          ref           UInt32 Par4
        );
        /// <summary>
        /// This and UserFunc08 through 10 take one value input and only two by-ref parameters.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc07(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3
        );
        /// <summary>
        /// Par2 and Par3 are in/out by reference; Par1 is copied and never reflects native changes.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc08(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3
        );
        /// <summary>
        /// Three-parameter shape, matching UserFunc07, 08 and 10.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc09(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3
        );
        /// <summary>
        /// The last of the three-parameter group that starts at UserFunc07.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc10(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3
        );
        /// <summary>
        /// UserFunc11 through 15 return to the four-parameter shape of UserFunc02.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc11(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3,
          ref           UInt32 Par4
        );
        /// <summary>
        /// Par2 to Par4 may be rewritten by the native call, so reusing the same variables across
        /// calls carries those values forward.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc12(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3,
          ref           UInt32 Par4
        );
        /// <summary>
        /// Same signature as UserFunc11, with one value input and three in/out 32-bit parameters.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc13(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3,
          ref           UInt32 Par4
        );
        /// <summary>
        /// Like the others, it returns the raw native Int32 with no check or translation on the
        /// managed side.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc14(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3,
          ref           UInt32 Par4
        );
        /// <summary>
        /// The final import; no wrapper in this class checks its Int32 result or reads back the
        /// by-ref values.
        /// </summary>
        [DllImport("ICPUSBKP3.dll")]
        public static extern Int32 UserFunc15(
          UInt32 Par1,
          ref           UInt32 Par2,
          ref           UInt32 Par3,
          ref           UInt32 Par4
        );
    }
}
