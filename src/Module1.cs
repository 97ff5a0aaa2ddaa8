/*
 * Turns callbacks from the native headset SDK into one managed static event, and holds the runtime
 * support that loads and unloads the module. Native handlers in Module1 write a trace tagged with
 * Adapter.Tag. For mute, call-state and device-state changes they also call
 * Adapter.raise_CallbackEvent, passing an EventType value as sender and a CallbackEventArgs
 * holding an int read from the native argument struct. Start-up goes through
 * InitializeLanguageSupport, which raises ModuleRefCount and keeps a stage-specific failure
 * message in a GC-handle root, so any exception can be rethrown as a ModuleLoadException carrying
 * that message. Teardown goes through DomainUnload or Cleanup, which lower the same count, run the
 * app-domain exit callbacks and tear down the default domain only when the count reaches zero.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace HeadSets.Plantronics.PlantronicsSdkAdapter
{
    /// <summary>
    /// Carries one int from a native callback to subscribers of Adapter.CallbackEvent; the value is
    /// fixed in the constructor and exposed read-only.
    /// </summary>
    public class CallbackEventArgs : EventArgs
    {
        private int _status;
        /// <summary>
        /// For mute events this is 1 or 0; for call-state and device-state events it is the first
        /// int of the native argument struct, passed through unchanged.
        /// </summary>
        public int Status
        {
            get { return _status; }
        }
        public CallbackEventArgs(int status)
        {
            _status = status;
        }
    }
    public sealed partial class Adapter
    {
        #region Common Members
        /// <summary>
        /// Computed once when Adapter is first used; every trace line in this file, including those
        /// written from Module1's native handlers, uses it as its category.
        /// </summary>
        internal static string Tag = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        /// <summary>
        /// Static backing delegate, so a subscriber stays referenced until it is removed through
        /// the event's remove accessor.
        /// </summary>
        static EventHandler<CallbackEventArgs> _CallbackEvent;
        public static event EventHandler<CallbackEventArgs> CallbackEvent
        {
            add { _CallbackEvent += value; }
            remove { _CallbackEvent -= value; }
        }
        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation. Handlers run synchronously on the
        /// thread that called this method, which for the native handlers is whatever thread invoked
        /// them. The sender is a boxed EventType value rather than an Adapter, and an exception
        /// thrown by a handler propagates to the caller.
        /// </summary>
        public static void raise_CallbackEvent(object sender, CallbackEventArgs e)
        {
            EventHandler<CallbackEventArgs> handler = _CallbackEvent;
            if (handler != null)
                handler(sender, e);
        }
        static object commandLock = new object();

        /// <summary>
        /// Private so that no outside code can create an Adapter; its members shown here are all
        /// static.
        /// </summary>
        private Adapter()
        {
        }
        #endregion

        #region Plantronics SDK HeadSate Connect/Disconnec API
        /// <summary>
        /// Writes a trace, then hands back whatever AddDeviceCallback returns without checking it.
        /// </summary>
        public static int HSConnected()
        {
            Logging.WriteTrace(Tag, "DeviceConnected");

            return AddDeviceCallback();
        }
        /// <summary>
        /// Always returns 0 after clearing DeviceEventCallback and DeviceListenerCallback.
        /// </summary>
        public static unsafe int HSDisconnected()
        {
            Logging.WriteTrace(Tag, "DeviceDisconnected");

            global::Module1.DeviceEventCallback = 0;
            global::Module1.DeviceListenerCallback = 0;
            return 0;
        }
        #endregion
    }
}

internal partial class Module1
{
    /// <summary>
    /// UnmanagedCallersOnly lets native code call this through a function pointer, while managed
    /// code cannot call it directly. This handler only writes a trace and ignores both e and args.
    /// </summary>
    [UnmanagedCallersOnly]
    internal static unsafe void OnTalkButtonPressed(
      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceEventCallback* e,
      global::DeviceEventArgs* args)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "onTalkButtonPressed");

    }
    /// <summary>
    /// The muted flag is the byte at offset 8 of args. Any nonzero byte logs as True, but only a
    /// byte equal to exactly 1 raises Status 1.
    /// </summary>
    [UnmanagedCallersOnly]
    internal static unsafe void OnMuteStateChanged(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceEventCallback* e,
      global::DeviceEventArgs* args)
    {
        bool muted = *((byte*)args + 8) != 0;
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "CMDeviceEventCallback::onMuteStateChanged = " + muted); 

        // Traced cases: a byte of 1 logs "= True" and raises Status 1; a byte of 0 logs "= False"
        // and raises Status 0; a byte of 2 logs "= True" but raises Status 0.
        if (*((byte*)args + 8) == 1)
        {
            global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.raise_CallbackEvent(global::HeadSets.Plantronics.PlantronicsSdkAdapter.EventType.OnMuteStateChangedInCMDeviceEventCallback, new global::HeadSets.Plantronics.PlantronicsSdkAdapter.CallbackEventArgs(1));

        }
        else
        {
            global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.raise_CallbackEvent(global::HeadSets.Plantronics.PlantronicsSdkAdapter.EventType.OnMuteStateChangedInCMDeviceEventCallback, new global::HeadSets.Plantronics.PlantronicsSdkAdapter.CallbackEventArgs(0));
        }

    }
    /// <summary>
    /// Like OnTalkButtonPressed, this and the next three device-event handlers only write a trace
    /// and raise no CallbackEvent.
    /// </summary>
    [UnmanagedCallersOnly]
    internal static unsafe void OnButtonPressed(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceEventCallback* e,
      global::DeviceEventArgs* args)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "onButtonPressed");

    }
    [UnmanagedCallersOnly]
    internal static unsafe void OnAudioStateChanged(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceEventCallback* e,
      global::DeviceEventArgs* args)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "onAudioStateChanged");

    }
    [UnmanagedCallersOnly]
    internal static unsafe void OnFlashButtonPressed(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceEventCallback* e,
      global::DeviceEventArgs* args)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "onFlashButtonPressed");

    }
    [UnmanagedCallersOnly]
    internal static unsafe void OnSmartButtonPressed(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceEventCallback* e,
      global::DeviceEventArgs* args)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "onSmartButtonPressed");

    }
    /// <summary>
    /// The listener handlers take CMDeviceListenerCallback and DeviceListenerEventArgs instead of
    /// the device-event types. Each of them only writes a trace, so no listener event reaches
    /// CallbackEvent subscribers.
    /// </summary>
    [UnmanagedCallersOnly]
    internal static unsafe void OnBaseButtonPressed(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceListenerCallback* e,
      global::DeviceListenerEventArgs* args)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "onBaseButtonPressed");

    }
    [UnmanagedCallersOnly]
    internal static unsafe void OnATDStateChanged(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceListenerCallback* e,
      global::DeviceListenerEventArgs* args)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "onATDStateChanged");

    }
    [UnmanagedCallersOnly]
    internal static unsafe void OnBaseStateChanged(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceListenerCallback* e,
      global::DeviceListenerEventArgs* args)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "onBaseStateChanged");

    }
    [UnmanagedCallersOnly]
    internal static unsafe void OnHeadsetButtonPressed(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceListenerCallback* e,
      global::DeviceListenerEventArgs* args)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "onHeadsetButtonPressed");

    }
    [UnmanagedCallersOnly]
    internal static unsafe void OnHeadsetStateChanged(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceListenerCallback* e,
      global::DeviceListenerEventArgs* args)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "onHeadsetStateChanged");

    }
    /// <summary>
    /// Reads the 32-bit int at byte offset 4 of the Call. SetCallId writes the same slot, so a
    /// value set there reads back here unchanged.
    /// </summary>
    internal static unsafe int GetCallId(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.Call* e)
    {
        return *(int*)((byte*)e + 4);
    }
    internal static unsafe void SetCallId(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.Call* e,
      int id)
    {
        *(int*)((byte*)e + 4) = id;
    }
    internal static unsafe int GetConferenceId(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.Call* e)
    {
        return 0;
    }
    internal static unsafe void SetConferenceId(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.Call* e,
      int id)
    {
    }
    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal static unsafe bool GetInConference(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.Call* e)
    {
        return false;
    }
    internal static unsafe void SetInConference(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.Call* e,
      [MarshalAsAttribute(UnmanagedType.U1)] bool bConference)
    {
    }
    /// <summary>
    /// Treats the first int of pcscArgs as the call state. It traces that int, raises it as Status
    /// with OnCallStateChangedInCallEventSink as sender, and returns true once every handler has
    /// returned. For example, a state of 3 logs "State = 3" and delivers Status 3.
    /// </summary>
    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal static unsafe bool CallEventSinkOnCallStateChanged(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CallEventSink* e,
      global::CallStateEventArgs* pcscArgs)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "CallEventSink.OnCallStateChanged: State = " + *((int*)pcscArgs)); 

        global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.raise_CallbackEvent(global::HeadSets.Plantronics.PlantronicsSdkAdapter.EventType.OnCallStateChangedInCallEventSink, new global::HeadSets.Plantronics.PlantronicsSdkAdapter.CallbackEventArgs(*((int*)pcscArgs)));

        return true;
    }
    /// <summary>
    /// Only traces the request and returns true; pcscArgs is not read.
    /// </summary>
    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal static unsafe bool CallEventSinkOnCallRequest(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.CallEventSink* e,
      global::CallRequestEventArgs* pcscArgs)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "OnCallRequest");

        return true;
    }
    internal static unsafe void* CallEventSinkAllocate(uint size)
    {
        return @new(size);
    }
    internal static unsafe void CallEventSinkFree(void* p)
    {
        delete(p);
    }
    /// <summary>
    /// Same steps as CallEventSinkOnCallStateChanged, but the sender is
    /// OnCallStateChangedInSessionManagerEventSink, so subscribers can tell the two sources apart
    /// while Status carries the same first-int state.
    /// </summary>
    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal static unsafe bool SessionManagerEventSinkOnCallStateChanged(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.SessionManagerEventSink* e,
      global::CallStateEventArgs* cseArgs)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "SessionManagerEventSink.OnCallStateChanged: State = " + *((int*)cseArgs)); 

        global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.raise_CallbackEvent(global::HeadSets.Plantronics.PlantronicsSdkAdapter.EventType.OnCallStateChangedInSessionManagerEventSink, new global::HeadSets.Plantronics.PlantronicsSdkAdapter.CallbackEventArgs(*((int*)cseArgs)));

        return true;
    }
    /// <summary>
    /// The first int of devArgs is traced and raised as Status, with
    /// OnDeviceStateChangedInSessionManagerEventSink as sender; the method returns true after the
    /// handlers return.
    /// </summary>
    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal static unsafe bool SessionManagerEventSinkOnDeviceStateChanged(

      global::HeadSets.Plantronics.PlantronicsSdkAdapter.SessionManagerEventSink* e,
      global::DeviceStateEventArgs* devArgs)
    {
        global::HeadSets.Logging.WriteTrace(global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.Tag, "OnDeviceStateChanged: State = " + *((int*)devArgs)); 

        global::HeadSets.Plantronics.PlantronicsSdkAdapter.Adapter.raise_CallbackEvent(global::HeadSets.Plantronics.PlantronicsSdkAdapter.EventType.OnDeviceStateChangedInSessionManagerEventSink, new global::HeadSets.Plantronics.PlantronicsSdkAdapter.CallbackEventArgs(*((int*)devArgs)));

        return true;
    }
    internal static unsafe void* SessionManagerEventSinkAllocate(uint size)
    {
        return @new(size);
    }
    internal static unsafe void SessionManagerEventSinkFree(void* p)
    {
        delete(p);
    }

    /// <summary>
    /// Always throws. The result combines the exception that stopped loading with the one raised
    /// while cleaning up after it, under the Nested message; Cleanup uses it.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(

      global::System.Exception innerException,
      global::System.Exception nestedException)
    {
        throw new global::CrtImplementationDetails.ModuleLoadExceptionHandlerException(global::CrtImplementationDetails.ModuleLoadException.Nested, innerException, nestedException);
    }

    /// <summary>
    /// Always throws; used when no earlier exception is available to attach.
    /// </summary>
    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new global::CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(

      string errorMessage,
      Exception innerException)
    {
        throw new global::CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds the handler to the module uninitializer; InitializeUninitializer passes DomainUnload
    /// through here.
    /// </summary>
    internal static void RegisterModuleUninitializer(global::System.EventHandler handler)
    {
        global::CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Rebuilds a Guid from the native 16-byte layout: a 32-bit field at offset 0, 16-bit fields at
    /// offsets 4 and 6, then single bytes at offsets 8 through 15. The first field is reinterpreted
    /// as uint with its bits unchanged.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe global::System.Guid FromGuid(global::_GUID* guid)
    {
        return new global::System.Guid((uint)*(int*)guid, *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
    }
    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // True only when the stored reason value is greater than 1.
        return __scrt_native_dllmain_reason > 1;
    }

    [SecuritySafeCritical]
    internal static unsafe int DoNothing(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        // True when the per-process part exists but the default domain has not yet initialized it.
        // Otherwise it is true only when the native part exists, is not yet initialized in the
        // default domain, and the native startup state is still uninitialized. For example,
        // HasPerProcess true with DefaultDomainInitializedPerProcess false gives true whatever the
        // native checks say.
        return (HasPerProcess() && !DefaultDomainInitializedPerProcess) || (HasNative() && !DefaultDomainInitializedNative && __scrt_current_native_startup_state == global::__scrt_native_startup_state.uninitialized);
    }

    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal static bool NeedsUninitialization()
    {
        // Simply mirrors DefaultDomainInitialized.
        return DefaultDomainInitialized;
    }

    /// <summary>
    /// Each Reset method below returns a single flag or Progress field to 0, false or NotStarted.
    /// It touches nothing else and frees nothing the field tracked.
    /// </summary>
    internal static void ResetInitialized()
    {
        Initialized = 0;
    }

    internal static void ResetUninitialized()
    {
        Uninitialized = 0;
    }

    internal static void ResetIsDefaultDomain()
    {
        IsDefaultDomain = false;
    }

    internal static void ResetInitializedVtables()
    {
        InitializedVtables = global::CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetInitializedNative()
    {
        InitializedNative = global::CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetInitializedPerProcess()
    {
        InitializedPerProcess = global::CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetInitializedPerAppDomain()
    {
        InitializedPerAppDomain = global::CrtImplementationDetails.Progress.NotStarted;
    }

    /// <summary>
    /// Stores the message before the call. If InitializeDefaultDomain throws, a later GcRootGet on
    /// e, such as the one in InitializeLanguageSupport's catch, then reports this stage.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultAppDomain(global::CrtImplementationDetails.LanguageSupport* e)
    {
        GcRootSet((global::GcRootString*)e, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultDomain();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void InitializeUninitializer(global::CrtImplementationDetails.LanguageSupport* e)
    {
        GcRootSet((global::GcRootString*)e, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new global::System.EventHandler(DomainUnload));
    }

    [SecurityCritical]
    internal static void UninitializeAppDomain()
    {
        _app_exit_callback();
    }
    [SecurityCritical]
    internal static unsafe int UninitializeDefaultDomain(void* cookie)
    {
        // _exit_callback runs while the per-process and native flags still read as initialized;
        // they are cleared only after it returns.
        _exit_callback();
        DefaultDomainInitializedPerProcess = false;
        // _cexit runs and the start-up state is reset only while DefaultDomainStartedCrt is set. It
        // is cleared afterwards, so a second call skips _cexit.
        if (DefaultDomainStartedCrt)
        {
            _cexit();
            __scrt_current_native_startup_state = global::__scrt_native_startup_state.uninitialized;
            DefaultDomainStartedCrt = false;
        }
        DefaultDomainInitializedNative = false;
        return 0;
    }

    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    [SecurityCritical]
    internal static void DomainUnload(object sender, global::System.EventArgs e)
    {
        if (Initialized != 0)
        {
            if (Interlocked.Exchange(ref Uninitialized, 1) == 0)
            {
                // The count is decremented before the app-domain exit callbacks run, and only the
                // caller that brings it to zero goes on to TearDownDefaultDomain.
                bool lastReference = Interlocked.Decrement(ref ModuleRefCount) == 0;
                UninitializeAppDomain();
                if (lastReference)
                    TearDownDefaultDomain();
            }
        }
    }

    /// <summary>
    /// Pointers stored by _initatexit_m and _initatexit_app_domain are encoded with EncodePointer,
    /// so a reader must pass them through DecodePointer before dereferencing.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* _Ptr);
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Binds to malloc; CallEventSinkAllocate and SessionManagerEventSinkAllocate return its result
    /// unchanged, so null on failure passes through.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc")]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* @new(uint size);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free")]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DeleteArray(void* p0, uint p1);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free")]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void delete(void* p0, uint p1);
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "__std_exception_destroy")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(global::__std_exception_data* p0);
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "__std_exception_copy")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(global::__std_exception_data* p0, global::__std_exception_data* p1);
    /// <summary>
    /// Bindings into HeadsetSdk.dll. getSessionManager takes a pointer to the slot that receives
    /// the session manager and returns an SMResult.
    /// </summary>
    [DllImport("HeadsetSdk.dll", EntryPoint = "ShutDownSpokesRuntime", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ShutDownSpokesRuntime();
    [DllImport("HeadsetSdk.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "getSessionManager")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe global::SMResult getSessionManager(global::ISessionManager** sessionManager);
    [DllImport("HeadsetSdk.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "InitSpokesRuntime")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int InitSpokesRuntime();
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p);
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_getFiberPtrId")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();
    /// <summary>
    /// Called here only from UninitializeDefaultDomain, and only while DefaultDomainStartedCrt is
    /// set.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "_cexit")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();
    [DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint = "Sleep")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "abort")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__security_init_cookie")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "__FrameUnwindFilter")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(global::_EXCEPTION_POINTERS* p0);
    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "terminate")]
    internal static extern void terminate();

    /// <summary>
    /// Undoes the reference taken in InitializeLanguageSupport. It lowers ModuleRefCount, runs the
    /// app-domain exit callbacks, and tears down the default domain only if that decrement reached
    /// zero. If cleanup itself throws, the nested exception is thrown from here, so the caller's
    /// own ThrowModuleLoadException is never reached.
    /// </summary>
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void Cleanup(

      global::CrtImplementationDetails.LanguageSupport* e,
      Exception innerException)
    {
        try
        {
            bool lastReference = Interlocked.Decrement(ref ModuleRefCount) == 0;
            UninitializeAppDomain();
            if (lastReference)
                TearDownDefaultDomain();
        }
        catch (global::System.Exception nestedException)
        {
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    [SecurityCritical]
    internal static unsafe global::CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(global::CrtImplementationDetails.LanguageSupport* e)
    {
        GcRootAlloc((global::GcRootString*)e);
        return e;
    }

    [SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(global::CrtImplementationDetails.LanguageSupport* e)
    {
        GcRootFree((global::GcRootString*)e);
    }
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void InitializeLanguageSupport(global::CrtImplementationDetails.LanguageSupport* e)
    {
        bool referenceAdded = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            GcRootSet((global::GcRootString*)e, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The empty try puts the increment and the flag in a finally inside a constrained
            // region, so a thread abort cannot land between raising ModuleRefCount and recording
            // referenceAdded. The catch then decrements exactly when the count was raised.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref ModuleRefCount);
                referenceAdded = true;
            }
            InitializeAppDomain(e);
        }
        catch (global::System.Exception exception)
        {
            // If GcRootSet threw before the increment, Cleanup is skipped, because decrementing a
            // count that was never raised would unbalance it.
            if (referenceAdded)
                Cleanup(e, exception);
            // GcRootGet returns the message stored last on e, so a later GcRootSet by a deeper
            // stage replaces the generic one set above.
            ThrowModuleLoadException(GcRootGet((global::GcRootString*)e), exception);
        }
        catch
        {
            if (referenceAdded)
                Cleanup(e, null);
            ThrowModuleLoadException(GcRootGet((global::GcRootString*)e), null);
        }
    }

    /// <summary>
    /// Returns null if nothing has been stored since GcRootAlloc. Converting a zeroed slot, as left
    /// by GcRootFree, gives an unallocated handle, and reading Target from it throws
    /// InvalidOperationException.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GcRootGet(global::GcRootString* e)
    {
        // The handle is kept pointer-sized at the start of the root, so it fits on 32-bit and
        // 64-bit alike.
        global::System.Runtime.InteropServices.GCHandle handle = (global::System.Runtime.InteropServices.GCHandle)(*(nint*)e);
        return (string)handle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe global::GcRootString* GcRootSet(global::GcRootString* e, string t)
    {
        // Only the handle's target changes; the slot keeps the same handle value, so earlier
        // copies of e still see the new message.
        global::System.Runtime.InteropServices.GCHandle handle = (global::System.Runtime.InteropServices.GCHandle)(*(nint*)e);
        handle.Target = t;
        return e;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void GcRootFree(global::GcRootString* e)
    {
        // Frees the handle, then zeroes the slot. It must run once per GcRootAlloc, because a
        // second call converts the zeroed slot and Free throws InvalidOperationException.
        global::System.Runtime.InteropServices.GCHandle handle = (global::System.Runtime.InteropServices.GCHandle)(*(nint*)e);
        handle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// GCHandle.Alloc with no type gives a normal strong handle, so a string later stored by
    /// GcRootSet stays alive until GcRootFree.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe global::GcRootString* GcRootAlloc(global::GcRootString* e)
    {
        *(nint*)e = (nint)global::System.Runtime.InteropServices.GCHandle.Alloc(null);
        return e;
    }

    /// <summary>
    /// Returns a boxed GCHandle rebuilt from LockHandle, or null when no handle is stored. The
    /// ValueType return type lets a caller tell these two cases apart with a null check.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe global::System.ValueType GetLockHandle()
    {
        ValueType result;
        if (LockHandle != null)
            result = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(LockHandle));
        else
            result = null;
        return result;
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void CreateLock(object value)
    {
        // The stored handle is cleared before SetLockObject receives the new object.
        LockHandle = null;
        SetLockObject(value);
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        return GetLockObject() != null;
    }
    /// <summary>
    /// The first call, when no lock object exists, creates one and resets the count to 0 before
    /// incrementing. Three calls therefore leave LockRefCount at 3.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AddLockReference()
    {
        if (!IsLockInitialized())
        {
            CreateLock(new Object());
            LockRefCount = 0;
        }
        LockRefCount = LockRefCount + 1;
    }
    /// <summary>
    /// Calls must balance AddLockReference. With the count at 3, the third release frees the lock
    /// object; a fourth release would take the count to -1 without calling FreeLockObject.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLockReference()
    {
        LockRefCount = LockRefCount - 1;
        // Only the release that brings the count to exactly 0 calls FreeLockObject.
        if (LockRefCount == 0)
            FreeLockObject();
    }
    /// <summary>
    /// Adds a reference, then reports whether a lock object exists afterwards; the at-exit
    /// initializers go on only when it does.
    /// </summary>
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    [DebuggerStepThrough]
    internal static bool AllocGlobalLock()
    {
        AddLockReference();
        return IsLockInitialized();
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void DeallocGlobalLock()
    {
        ReleaseLockReference();
    }

    /// <summary>
    /// Allocates a 128-byte unmanaged buffer and stores its encoded address as both begin and end,
    /// which marks the list empty, with a recorded size of 32. Returns 1 on that path and 0 when no
    /// lock object exists, in which case the list fields are left untouched. Marshal.AllocHGlobal
    /// throws OutOfMemoryException if the allocation fails.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (AllocGlobalLock())
        {
            IntPtr buffer = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)EncodePointer(buffer.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size_m = 32u;
            result = 1;
        }
        return result;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        if (AllocGlobalLock())
        {
            // Same setup as _initatexit_m, but for the app-domain list, with its own begin, end
            // and size fields.
            IntPtr buffer = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(buffer.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }
    [DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
        return typeof(global::CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }
    /// <summary>
    /// Treats the pointer value as a metadata token and casts it to int. It resolves that token
    /// against this module and returns the resolved method's native entry point.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = GetThisModuleHandle();
        RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        global::System.IntPtr functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }

    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for its lifetime, so a
    /// pointer taken to it stays valid.
    /// </summary>
    [FixedAddressValueType]
    internal static global::CrtImplementationDetails.Progress InitializedPerProcess;
    /// <summary>
    /// A 0/1 gate: DomainUnload sets it to 1 atomically so its teardown runs only once until
    /// ResetUninitialized.
    /// </summary>
    [FixedAddressValueType]
    internal static int Uninitialized;
    [FixedAddressValueType]
    internal static global::CrtImplementationDetails.Progress InitializedPerAppDomain;
    /// <summary>
    /// DomainUnload does nothing while this is 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int Initialized;
    [FixedAddressValueType]
    internal static global::CrtImplementationDetails.Progress InitializedNative;
    [FixedAddressValueType]
    internal static bool IsDefaultDomain;
    [FixedAddressValueType]
    internal static global::CrtImplementationDetails.Progress InitializedVtables;
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Raw GCHandle value of the lock object, or null when none exists; GetLockHandle converts it
    /// back.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* LockHandle;
    /// <summary>
    /// Number of outstanding AddLockReference calls; AddLockReference resets it to 0 when it first
    /// creates the lock object.
    /// </summary>
    [FixedAddressValueType]
    internal static int LockRefCount;
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// Encoded address of the app-domain at-exit buffer; decode it with DecodePointer before use.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;    

}

namespace CrtImplementationDetails
{
    /// <summary>Represents errors that occur during application execution for a C++ native module.</summary>
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        /// <summary>
        /// The message that ThrowNestedModuleLoadException passes.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
        /// <summary>
        /// Standard serialization constructor used when a serialized ModuleLoadException is read
        /// back.
        /// </summary>
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        /// <summary>
        /// Used by ThrowModuleLoadException to attach the exception that stopped loading beneath
        /// the stage message.
        /// </summary>
        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public ModuleLoadException(string message) : base(message)
        {
        }
    }
}
