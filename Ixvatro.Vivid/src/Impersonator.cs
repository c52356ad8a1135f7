/*
 * Runs code under another Windows account. Constructing an Impersonator logs the given user on,
 * duplicates the logon token and impersonates it on the current thread, and Dispose undoes that.
 * Callers wrap the work in a using block so the undo runs even if the work throws. Any failing
 * Win32 step makes the constructor throw Win32Exception carrying the last Win32 error code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Ixvatro.Vivid
{
    /// <summary>
    /// Represents a Win32 access token
    /// </summary>
    public class Impersonator : System.IDisposable
    {
        /// <summary>
        /// Null until impersonation succeeds; UndoImpersonation checks for null before calling
        /// Undo.
        /// </summary>
        private WindowsImpersonationContext _impersonationContext;

        /// <summary>
        /// Instantiates an object immediately impersonates a user, deferring how that impersonation is accomplished
        /// to other functions defined within this class
        /// </summary>
        /// <param name="userName">All or a portion of a domain user</param>
        /// <param name="domainName">Name of the logon server, domain controller, or local computer</param>
        /// <param name="password">User's password or other access credentials</param>
        public Impersonator(string userName, string domainName, string password)
        {
            ImpersonateValidUser(userName, domainName, password);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path undoes impersonation, and the class declares no finalizer, so
        /// the thread is reverted only through Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                UndoImpersonation();
            }
        }

        #endregion

        /// <summary>
        /// Attempts to impersonate a user by calling the LogonUser function in the Advapi32 framework
        /// </summary>
        /// <param name="userName">All or a portion of a domain user</param>
        /// <param name="domain">Name of the logon server, domain controller, or local computer</param>
        /// <param name="password">User's password or other access credentials</param>
        private void ImpersonateValidUser(string userName, string domain, string password)
        {
            WindowsIdentity tempWindowsIdentity;
            IntPtr token = IntPtr.Zero;
            IntPtr tokenDuplicate = IntPtr.Zero;

            try
            {
                // RevertToSelf first drops any impersonation already on the thread, so the logon
                // starts from the process identity. Each step runs only if the one before it
                // reported success (true, or nonzero).
                if (NativeMethods.RevertToSelf())
                {
                    if (NativeMethods.LogonUser(userName, domain, password, 9, 0, ref token) != 0)
                    {
                        if (NativeMethods.DuplicateToken(token, 2, ref tokenDuplicate) != 0)
                        {
                            // The identity is built from the duplicated token, and Impersonate
                            // switches the thread to it; the returned context is kept so Dispose
                            // can undo it.
                            tempWindowsIdentity = new WindowsIdentity(tokenDuplicate);
                            _impersonationContext = tempWindowsIdentity.Impersonate();
                        }
                        else
                        {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                    }
                    else
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                else
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // Both handles are closed whether or not a step threw. The zero checks skip
                // handles that were never obtained, e.g. tokenDuplicate when LogonUser fails.
                if (token != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(token);
                }
                if (tokenDuplicate != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(tokenDuplicate);
                }
            }
        }

        /// <summary>
        /// Reverts the impersonation by undoing the impersonation context
        /// </summary>
        private void UndoImpersonation()
        {
            if (_impersonationContext != null)
            {
                _impersonationContext.Undo();
            }
        }
    }
}
