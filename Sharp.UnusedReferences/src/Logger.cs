/*
 * Wraps the Visual Studio status bar service in static helpers for text, animation, progress and
 * freezing. The service is fetched from the global service provider on first use of StatusBar and
 * cached. Text and animation calls first check whether the bar is frozen and return S_FALSE
 * without touching it if so; progress, insertion-mode and freeze calls always go through. Showing
 * and hiding progress share the UserID cookie.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Sharp.UnusedReferences.Enums;

namespace Sharp.UnusedReferences
{
    static class Logger
    {
        //http://msdn.microsoft.com/EN-US/Library/microsoft.visualstudio.shell.interop.ivsstatusbar(v=VS.100) .aspx

        static IVsStatusbar IVsStatusbarInstance;

        public static IVsStatusbar StatusBar
        {
            get
            {
                if (IVsStatusbarInstance == null)
                {
                    // A null result is not cached, so the lookup repeats on the next access.
                    IVsStatusbarInstance = ServiceProvider.GlobalProvider.GetService(typeof(SVsStatusbar)) as IVsStatusbar;
                }
                return IVsStatusbarInstance;
            }
        }

        private static bool IsStatusBarFrozen
        {
            get
            {
                int pfFrozen; 
                // Any nonzero flag becomes true through Convert.ToBoolean.
                StatusBar.IsFrozen(out pfFrozen);
                return Convert.ToBoolean(pfFrozen);
            }
        }

        private static uint UserID = 0;

        public static int StartStatusBarAnimation(IntPtr IntPtrBitmapStrip)
        {
            if (!IsStatusBarFrozen)
            {
                object BitmapStrip = IntPtrBitmapStrip;
                // The handle is boxed because Animation takes the strip as a ref object; 1 starts
                // the animation.
                return StatusBar.Animation(1, ref BitmapStrip);
            }
            else
                return VSConstants.S_FALSE;
        }

        public static int EndStatusBarAnimation(IntPtr IntPtrBitmapStrip)
        {
            if (!IsStatusBarFrozen)
            {
                object BitmapStrip = IntPtrBitmapStrip;
                // 0 stops the animation, after which the strip handle is released, so callers must
                // not reuse it.
                int hrResult = StatusBar.Animation(0, ref BitmapStrip);

                //delete the (hopefully) unmanaged memory
                Sharp.UnusedReferences.SafeNativeMethods.DeleteObject(IntPtrBitmapStrip);
                return hrResult;
            }
            else
                return VSConstants.S_FALSE;

        }

        public static int LogStatusBarProgress(int fInProgress, string pwszLabel, uint nComplete, uint nTotal)
        {
            // The cookie is passed by ref so the same progress bar is updated on each call.
            return StatusBar.Progress(ref UserID, 1, pwszLabel, nComplete, nTotal);
        }

        //the method will fail in case the statusbar was frozen
        public static int Log(string Message)
        {
            if (!IsStatusBarFrozen)
            {
                return StatusBar.SetText(Message);
            }
            else
                return VSConstants.S_FALSE;
        }

        public static int SetTextInsertionMode(UIE_TEXTINSMODE Mode)
        {
            object insertMode = Convert.ToInt32(Mode);
            return StatusBar.SetInsMode(ref insertMode);
        }

        public static int FreezeOutput(bool Freeze)
        {
            // While frozen, Log and the animation methods return S_FALSE.
            return StatusBar.FreezeOutput(Convert.ToInt32(Freeze));
        }

        public static int HideProgressBar()
        {
            // Passing 0 with the same cookie clears the bar started by LogStatusBarProgress.
            return StatusBar.Progress(ref UserID, 0, string.Empty, 0, 0);
        }
    }
}
