using System;
using System.Management;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;

namespace IDCard
{
    /// <summary>
    /// Wraps a named mutex that tells the first copy of the program apart from later ones. Only the
    /// object that created the mutex owns it and may release it.
    /// </summary>
    public class SingleInstance : IDisposable
    {
        Mutex singleInstMutex = null;
        // check if the mutex is created or opened
        bool created = false;

        // Summary: Releases all resources used * by this * Mutex *.
        public void Dispose()
        {
            // thread is ending release and dispose the mutex.
            ReleaseMutex();
            singleInstMutex.Dispose();
            // this prevent * this * object formbeing put in the finalisation queue.
            GC.SuppressFinalize(this);

        }
        /* Summary: checks if * this * is the only instance running * **/
        public bool IsSingleInstance
        {
            // True only while this object created the mutex and has not released it yet, so it
            // reads false after Dispose.
            get { return created; }
        }

        /* Summary: Initializes a new instance of the Mutex class with a Boolean value

         * identifier.

         *

         */
        public SingleInstance(string id)
        {
            // If a given mutex is not present in the OS, that is the first * instance* 
            // is being created and the creation_success variable is set to true;,
            // otherwise the existing mutex is opened and created is set to false.
            singleInstMutex = new Mutex(true, id, out created);

            // we get everyone in windows
            MutexAccessRule mutexRule = new MutexAccessRule(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity mutexSecurity = new MutexSecurity();
            // grant everyone full access to the mutex
            mutexSecurity.AddAccessRule(mutexRule);

            // assign new security to the mutex
            singleInstMutex.SetAccessControl(mutexSecurity);
        }

        /* Summary: Safety precaution, in case the user forgets to call dispose to the ReleaseMutex to
         * allow another instance to come up,
         */
        ~SingleInstance()
        {
            ReleaseMutex();
        }

        /// <summary>
        /// Releases only when created is true, since only the creating object owns the mutex.
        /// Clearing the flag makes a second call, from Dispose and then the finalizer, do nothing.
        /// Any failure is swallowed.
        /// </summary>
        private void ReleaseMutex()
        {
            try
            {
                if (created)
                {
                    singleInstMutex.ReleaseMutex();
                    created = false;
                }
            }
            catch
            { }
        }

    }
}
