using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
    internal static uint __scrt_native_dllmain_reason;
    internal static global::__scrt_native_startup_state __scrt_current_native_startup_state;
    /// <summary>
    /// The default domain's start-up: its process-wide part and native part are set up, it started
    /// the C runtime (so _cexit must shut it down), and it must be torn down by the last reference.
    /// </summary>
    internal static bool DefaultDomainInitializedPerProcess;
    internal static bool DefaultDomainInitializedNative;
    internal static bool DefaultDomainStartedCrt;
    internal static bool DefaultDomainInitialized;
    /// <summary>
    /// The count of references to the module, taken by InitializeLanguageSupport.
    /// </summary>
    internal static int ModuleRefCount;
    /// <summary>
    /// The process-wide exit list: start and end stored encoded, and its size.
    /// </summary>
    internal static unsafe delegate*<void>* __onexitbegin_m;
    internal static unsafe delegate*<void>* __onexitend_m;
    internal static uint __exit_list_size_m;

    /// <summary>
    /// What a C++ module's loader does: a LanguageSupport on the stack, initialized, then destroyed.
    /// </summary>
    [ModuleInitializer]
    internal static unsafe void LoadModule()
    {
        global::CrtImplementationDetails.LanguageSupport languageSupport;
        ConstructLanguageSupport(&languageSupport);
        try
        {
            InitializeLanguageSupport(&languageSupport);
        }
        finally
        {
            DestroyLanguageSupport(&languageSupport);
        }
    }

    // Whether the module has process-wide state to set up: its process-wide exit list.
    internal static bool HasPerProcess()
    {
        return true;
    }

    // Whether the module has native parts to start: the C runtime that _cexit shuts down.
    internal static bool HasNative()
    {
        return true;
    }

    internal static unsafe void InitializeAppDomain(global::CrtImplementationDetails.LanguageSupport* e)
    {
        if (NeedsInitialization())
            InitializeDefaultAppDomain(e);
        GcRootSet((global::GcRootString*)e, "The C++ module failed to load during appdomain initialization.\n");
        _initatexit_app_domain();
        InitializeUninitializer(e);
        Initialized = 1;
    }

    internal static void InitializeDefaultDomain()
    {
        _initatexit_m();
        DefaultDomainInitializedPerProcess = true;
        DefaultDomainInitializedNative = true;
        DefaultDomainStartedCrt = true;
        DefaultDomainInitialized = true;
        __scrt_current_native_startup_state = global::__scrt_native_startup_state.initialized;
    }

    internal static unsafe void TearDownDefaultDomain()
    {
        if (NeedsUninitialization())
        {
            UninitializeDefaultDomain(null);
            DefaultDomainInitialized = false;
        }
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
    }

    internal static unsafe void _exit_callback()
    {
        RunExitList(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size_m);
    }

    /// <summary>
    /// Runs an exit list, last entry first, frees it and drops the global lock reference that its
    /// set-up took. A list that was never set up, or has already run, has size 0 and is left alone.
    /// </summary>
    private static unsafe void RunExitList(ref delegate*<void>* begin, ref delegate*<void>* end, ref uint size)
    {
        if (size == 0)
            return;
        delegate*<void>* first = (delegate*<void>*)DecodePointer(begin);
        for (delegate*<void>* entry = (delegate*<void>*)DecodePointer(end); entry > first;)
            ((delegate*<void>)DecodePointer((void*)*--entry))();
        Marshal.FreeHGlobal((IntPtr)first);
        begin = null;
        end = null;
        size = 0;
        DeallocGlobalLock();
    }

    internal static unsafe void SetLockObject(object value)
    {
        LockHandle = global::System.Runtime.InteropServices.GCHandle.ToIntPtr(global::System.Runtime.InteropServices.GCHandle.Alloc(value)).ToPointer();
    }

    internal static object GetLockObject()
    {
        ValueType handle = GetLockHandle();
        return handle == null ? null : ((global::System.Runtime.InteropServices.GCHandle)handle).Target;
    }

    internal static unsafe void FreeLockObject()
    {
        ((global::System.Runtime.InteropServices.GCHandle)GetLockHandle()).Free();
        LockHandle = null;
    }
}

/// <summary>
/// A slot holding a GCHandle, pointer-sized.
/// </summary>
internal struct GcRootString
{
    internal nint handle;
}

internal enum __scrt_native_startup_state
{
    uninitialized,
    initialized,
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID
{
}

internal struct __std_exception_data
{
}

internal struct _EXCEPTION_POINTERS
{
}

namespace CrtImplementationDetails
{
    internal struct LanguageSupport
    {
        internal global::GcRootString _errorMessage;
    }

    internal enum Progress
    {
        NotStarted,
    }

    internal class ThisModule
    {
    }

    /// <summary>
    /// A module load failure that also keeps the exception thrown while cleaning up after it.
    /// </summary>
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public Exception NestedException { get; }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }
    }

    internal sealed class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        /// <summary>
        /// Runs the handler when the process exits: .NET raises no DomainUnload.
        /// </summary>
        internal void AddHandler(EventHandler handler)
        {
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }
}
