/*
 * Binds two managed signatures to the same native redirector export. One passes float arrays and
 * the other double arrays, so callers pick the element precision the target library expects.
 */
using System.Runtime.InteropServices;

namespace BelneLia.Ethylene.SpyroLink
{
    internal static class SafeNativeMethods
    {

        /// <summary>
        /// The entry point and library name go as strings. The filename goes as a char buffer with
        /// an explicit length, and the status comes back through returnCode.
        /// </summary>
        [DllImport("ATSpyroRedirector.dll", EntryPoint = "InvokeDll")]
        public static extern int InvokeDllFloat(string entryPoint, string dllName, char[] fileName, int fileNameLength,
                                                [In] float[] spyIn, [In] float[] derivativeSpyIn, [Out] float[] spyOut, [Out] float[,] derivativeSpyOut, out int returnCode);

        [DllImport("ATSpyroRedirector.dll", EntryPoint = "InvokeDll")]
        public static extern int InvokeDllDouble(string entryPoint, string dllName, char[] fileName, int fileNameLength,
                                                [In] double[] spyIn, [In] double[] derivativeSpyIn, [Out] double[] spyOut, [Out] double[,] derivativeSpyOut, out int returnCode);

    }
}
