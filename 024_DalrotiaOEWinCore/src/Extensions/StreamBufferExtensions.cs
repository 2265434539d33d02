/*
 * Forces text written through a StreamWriter onto disk: the writer is flushed, and when its base
 * stream is a FileStream, the operating system's file buffers are then flushed through kernel32's
 * FlushFileBuffers on that stream's handle. When the base stream is not a FileStream, or it has no
 * handle, the error is logged and no exception is raised.
 */
#define CODE_ANALYSIS
using System;
using System.IO;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32.SafeHandles;

// ReSharper disable InconsistentNaming
namespace Dalrotia.OE.WinCore.Extensions
{
    public static class StreamBufferExtensions
    {
         [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
         public static void FlushToDisc(this StreamWriter streamWriter)
         {
             // StreamWriter.Flush also flushes the FileStream, so the bytes reach the operating
             // system before FlushFileBuffers asks it to write them to the device.
             streamWriter.Flush();
             var fileStream = streamWriter.BaseStream as FileStream;
             if (fileStream == null)
             {
                 LoggerFacade.GetCurrentClassLogger().Error("WriteAllText - Can not flush because stream is not a FileStream. It is {0}", streamWriter.BaseStream.GetType());
             }
             else
             {
                 SafeFileHandle fileHandle = fileStream.SafeFileHandle;
                 if (fileHandle == null)
                 {
                     LoggerFacade.GetCurrentClassLogger().Error("WriteAllText - Can not flush because fileHandle is not set.");
                 }
                 else
                 {
                     NativeMethods.FlushFileBuffers(fileHandle.DangerousGetHandle());
                 }
             }
         }

        private static class NativeMethods
        {
          [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
          public static extern bool FlushFileBuffers(IntPtr handle);
        }
    }
}
