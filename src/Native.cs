/*
 * Exposes the native SimulatePid and SimulatePidReg exports to managed code. Each export is
 * imported twice, once from the x86 build of the library and once from the x64 build, and a public
 * wrapper picks the import that matches the process bitness on every call. Callers pass raw
 * pointers to the instance memory and to a parameter pointer array, and these go straight to
 * native code. The managed side never allocates, pins or frees that memory.
 */
using System;
using System.Runtime.InteropServices;

namespace Simulator
{
    public static class Native
    {
        /// <summary>
        /// Cdecl must match how the native export was built. The 32-bit and 64-bit imports share an
        /// entry point and signature and differ only in the library file.
        /// </summary>
        [DllImport("DeviceInternalFunctions_x86.dll",
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "SimulatePid"
        )]
        static extern unsafe float SimulatePid32(
        void* instanceMemory,
        void** parameters,
        float pv,
        float sp,
        byte enablePid,
        byte firstRun,
        uint cTime
        );

        [DllImport("DeviceInternalFunctions_x64.dll",
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "SimulatePid"
        )]
        static extern unsafe float SimulatePid64(
           void* instanceMemory,
           void** parameters,
           float pv,
           float sp,
           byte enablePid,
           byte firstRun,
           uint cTime
           );

        /// <summary>
        /// Same pairing as the SimulatePid imports, for the SimulatePidReg export.
        /// </summary>
        [DllImport("DeviceInternalFunctions_x86.dll",
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "SimulatePidReg"
        )]
        static extern unsafe float SimulatePidReg32(
        void* instanceMemory,
        void** parameters,
        float pv,
        float sp,
        byte enablePid,
        byte firstRun,
        uint cTime
        );

        [DllImport("DeviceInternalFunctions_x64.dll",
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "SimulatePidReg"
        )]
        static extern unsafe float SimulatePidReg64(
           void* instanceMemory,
           void** parameters,
           float pv,
           float sp,
           byte enablePid,
           byte firstRun,
           uint cTime
           );


        /// <summary>
        /// The flags are passed as single bytes rather than marshalled bools, so the native code
        /// receives exactly the byte the caller supplied.
        /// </summary>
        public static unsafe float SimulatePid(void* instanceMemory, void** parameters, float pv, float sp, byte enablePid,byte firstRun,uint cTime)
        {
            // A process can load only the DLL that matches its bitness. P/Invoke binds a library
            // on first call, so the unused import is never resolved.
            if (!Environment.Is64BitProcess)
            {
                return SimulatePid32(instanceMemory, parameters, pv, sp, enablePid, firstRun, cTime);
            }
            else
            {
                return SimulatePid64(instanceMemory, parameters, pv, sp, enablePid, firstRun,cTime);
            }
        }

        /// <summary>
        /// Same dispatch as SimulatePid. Arguments and the float result pass through unchanged.
        /// </summary>
        public static unsafe float SimulatePidReg(void* instanceMemory, void** parameters, float pv, float sp, byte enablePid,byte firstRun,uint cTime)
        {
            if (!Environment.Is64BitProcess)
            {
                return SimulatePidReg32(instanceMemory, parameters, pv, sp, enablePid, firstRun,cTime);
            }
            else
            {
                return SimulatePidReg64(instanceMemory, parameters, pv, sp, enablePid, firstRun,cTime);
            }
        }
    }
}
