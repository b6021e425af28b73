/*
 * Ties a native icon handle's lifetime to DestroyIcon. IconCriticalHandle owns the handle and
 * frees it through the runtime's critical-handle release. IconContainer shows a
 * System.Drawing.Icon built over that same handle, and disposes the handle when it is disposed.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Welsatia.ShellIcons
{
    public class IconContainer : IDisposable
    {
        private IconCriticalHandle handle;
        private Icon icon;

        public IconContainer(IconCriticalHandle critHandle)
        {
            handle = critHandle;
            // Icon.FromHandle does not take ownership, so this Icon is usable only while the
            // critical handle is alive.
            icon = Icon.FromHandle(critHandle.Handle);
        }

        public void Dispose()
        {
            icon = null;
            if (handle != null)
            {
                handle.Dispose();
                handle = null;
            }
        }


        public Icon Icon
        {
            get
            {
                return icon;
            }
        }

    }

    public class IconCriticalHandle : CriticalHandle
    {
        public IconCriticalHandle(IntPtr handle)
            : base(IntPtr.Zero)
        {
            this.SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            if (!this.IsInvalid)
            {
                // If DestroyIcon fails, the method returns false, and the runtime sees the release
                // as failed.
                if (Win32.User32.DestroyIcon(base.handle))
                {
                    SetHandleAsInvalid();
                    return true;
                }
                else
                    return false;
            }
            else
                return true;
        }

        public IntPtr Handle
        {
            get
            {
                return handle;
            }
        }


        public override bool IsInvalid
        {
            get
            {
                // Zero counts as invalid, the same value passed to the base constructor, so
                // ReleaseHandle never calls DestroyIcon on it.
                return handle == IntPtr.Zero;
            }
        }

    }
}
