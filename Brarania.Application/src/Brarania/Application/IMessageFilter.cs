/*
 * Declares the COM message filter interface so managed code can implement it and decide how
 * incoming, rejected and pending cross-apartment calls are handled; only IUnknown methods precede
 * these three.
 */
using System;
using Brarania.Application.ViewModels;
using BelviLix.Plugins.Statistics;
using System.Runtime.InteropServices.ComTypes;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Brarania.Application
{
    [ComImport, Guid("00000016-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMessageFilter
    {
        /// <summary>
        /// PreserveSig keeps each int return as the raw COM result rather than turning failures
        /// into exceptions.
        /// </summary>
        [PreserveSig]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);
        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);
        [PreserveSig]
        int MessagePending(System.IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }
}
