using System;
using System.Runtime.InteropServices;
using System.Security;
namespace Interop.belrizo
{
    [Serializable]
    [SuppressUnmanagedCodeSecurity]
    public class NativeNVAPIMethods
    {
        /// <summary>
        /// NonSerialized has no effect on a const, since constants are not instance fields and are
        /// never serialized.
        /// </summary>
        [NonSerialized]
        public const string ModuleName = "GPU_NV.dll";

        /// <summary>
        /// The handle returned here is passed to every Modify and Get call; pCount receives the GPU
        /// count.
        /// </summary>
        [DllImport("GPU_NV.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool InitializeApi(out IntPtr hGpu, out int pCount);

        /// <summary>
        /// The delta is passed through unchanged; its unit and sign are decided by the native
        /// module.
        /// </summary>
        [DllImport("GPU_NV.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool ModifyGpuClock(IntPtr hGpu, int delta);

        [DllImport("GPU_NV.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool ModifyMemClock(IntPtr hGpu, int delta);

        [DllImport("GPU_NV.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool ModifyGpuVol(IntPtr hGpu, int delta);

        [DllImport("GPU_NV.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool SetPowerCap(IntPtr hGpu, int power);

        /// <summary>
        /// The type argument selects which reading is returned; each getter returns a plain int.
        /// </summary>
        [DllImport("GPU_NV.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int GetGpuClock(IntPtr hGpu, int type);

        [DllImport("GPU_NV.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int GetMemoryClock(IntPtr hGpu, int type);

        [DllImport("GPU_NV.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int GetGpuVoltage(IntPtr hGpu, int type);

        [DllImport("GPU_NV.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int GetPowerInfo(IntPtr hGpu, int type);

        /// <summary>
        /// Called once the handle from InitializeApi is no longer needed; the handle must not be
        /// reused afterwards.
        /// </summary>
        [DllImport("GPU_NV.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool UnLoadApi();
    }
}
