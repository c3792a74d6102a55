using System;
using System.Security.Permissions;
using System.Collections;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
namespace CrtImplementationDetails
{
    // Runs the registered cleanup handlers when the AppDomain is unloaded
    // or the process exits.
    //
    // This class is unusual in that it modifies and iterates over its instance data within the 
    // handler routine. This is not typically done.
    internal class ModuleUninitializer : Stack
    {
        // Multiple threads could be calling AddHandler, or running handlers,
        // at the same time. We need a lock to protect our state.
        private static Object _Lock = new Object();

        // The singleton instance of this class. The first call to AddHandler will
        // trigger the static constructor (below), and create the instance.
        internal static ModuleUninitializer _ModuleUninitializer;

        // Add the handler to the list.
        [System.Security.SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            lock (_Lock)
            {
                // Prepared ahead so the handler can run during unload or exit without being
                // compiled then.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
        }

        // The static constructor that creates the singleton instance.
        [System.Security.SecurityCritical]
        static ModuleUninitializer()
        {
            _ModuleUninitializer = new ModuleUninitializer();
        }

        // The initial instance creation code.
        [System.Security.SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler unloadHandler =
                new EventHandler(SingletonDomainUnload);
            // One handler serves both events, so cleanup runs whether the domain unloads or the
            // process exits.
            AppDomain.CurrentDomain.DomainUnload += unloadHandler;
            AppDomain.CurrentDomain.ProcessExit += unloadHandler;
        }

        // Our AppDomain unload handler.
        [PrePrepareMethod]
        [System.Security.SecurityCritical]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            // Handlers must not call AddHandler: the lock lets the same thread back in, and a Push
            // during the foreach makes the enumerator throw.
            lock (_Lock)
            {
                // A Stack enumerates newest first, so the handler added last runs first; handlers
                // stay registered afterwards.
                foreach (EventHandler handler in this)
                    handler(source, arguments);
            }
        }
    }
}
