/*
 * Sets up the native event path from the headset SDK runtime to managed code. AddDeviceCallback
 * starts the runtime, gets a session manager, and fills four native tables with Module1 handler
 * addresses: two device callbacks and two sinks. It then stores the two device callbacks in
 * Module1's statics and hands all four tables to the session manager's registerSinks. From then on
 * the runtime calls the handlers through those tables. The call sink and session sink handlers
 * answer through UnmanagedCallersOnly entries that turn their bool into a byte. The whole set-up
 * runs under commandLock.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace HeadSets
{
    internal static class Logging
    {
        /// <summary>
        /// Writes one trace line, "tag: message", to the listeners of System.Diagnostics.Trace.
        /// </summary>
        internal static void WriteTrace(string tag, string message)
        {
            // Trace.WriteLine takes the message first and the tag as its category, so swapping the
            // arguments would print the message where the tag belongs.
            Trace.WriteLine(message, tag);
        }
    }
}

namespace HeadSets.Plantronics.PlantronicsSdkAdapter
{
    /// <summary>
    /// The sender of CallbackEvent: which sink handler raised it, and so what its Status means.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// The members take the implicit values 0 to 3 in declaration order, so reordering them
        /// changes the number a handler reports as its sender.
        /// </summary>
        OnMuteStateChangedInCMDeviceEventCallback,
        OnCallStateChangedInCallEventSink,
        OnCallStateChangedInSessionManagerEventSink,
        OnDeviceStateChangedInSessionManagerEventSink,
    }

    internal struct Call
    {
    }

    /// <summary>
    /// The sinks are native objects that the SDK runtime calls: one entry for each Module1 handler,
    /// in the order Module1 declares them.
    /// </summary>
    internal unsafe struct CMDeviceEventCallback
    {
        /// <summary>
        /// The runtime finds each handler by its slot, not its name: onTalkButtonPressed at offset
        /// 0, onMuteStateChanged one pointer later (8 bytes in a 64-bit process), and so on.
        /// Reordering these fields would send events to the wrong handler.
        /// </summary>
        internal delegate* unmanaged<CMDeviceEventCallback*, global::DeviceEventArgs*, void> onTalkButtonPressed;
        internal delegate* unmanaged<CMDeviceEventCallback*, global::DeviceEventArgs*, void> onMuteStateChanged;
        internal delegate* unmanaged<CMDeviceEventCallback*, global::DeviceEventArgs*, void> onButtonPressed;
        internal delegate* unmanaged<CMDeviceEventCallback*, global::DeviceEventArgs*, void> onAudioStateChanged;
        internal delegate* unmanaged<CMDeviceEventCallback*, global::DeviceEventArgs*, void> onFlashButtonPressed;
        internal delegate* unmanaged<CMDeviceEventCallback*, global::DeviceEventArgs*, void> onSmartButtonPressed;
    }

    internal unsafe struct CMDeviceListenerCallback
    {
        /// <summary>
        /// Each entry gets the table itself as its first argument, so a handler can tell which
        /// callback object the runtime called it through.
        /// </summary>
        internal delegate* unmanaged<CMDeviceListenerCallback*, global::DeviceListenerEventArgs*, void> onBaseButtonPressed;
        internal delegate* unmanaged<CMDeviceListenerCallback*, global::DeviceListenerEventArgs*, void> onATDStateChanged;
        internal delegate* unmanaged<CMDeviceListenerCallback*, global::DeviceListenerEventArgs*, void> onBaseStateChanged;
        internal delegate* unmanaged<CMDeviceListenerCallback*, global::DeviceListenerEventArgs*, void> onHeadsetButtonPressed;
        internal delegate* unmanaged<CMDeviceListenerCallback*, global::DeviceListenerEventArgs*, void> onHeadsetStateChanged;
    }

    internal unsafe struct CallEventSink
    {
        /// <summary>
        /// These entries return a byte rather than a bool, matching the Entry wrappers in Module1,
        /// which return 1 for true and 0 for false.
        /// </summary>
        internal delegate* unmanaged<CallEventSink*, global::CallStateEventArgs*, byte> onCallStateChanged;
        internal delegate* unmanaged<CallEventSink*, global::CallRequestEventArgs*, byte> onCallRequest;
    }

    internal unsafe struct SessionManagerEventSink
    {
        /// <summary>
        /// This sink has the same CallStateEventArgs entry as CallEventSink, so a call state can
        /// arrive by either path. EventType's two call-state values keep them apart.
        /// </summary>
        internal delegate* unmanaged<SessionManagerEventSink*, global::CallStateEventArgs*, byte> onCallStateChanged;
        internal delegate* unmanaged<SessionManagerEventSink*, global::DeviceStateEventArgs*, byte> onDeviceStateChanged;
    }

    public sealed partial class Adapter
    {
        /// <summary>
        /// Starts the SDK runtime and hands it the four sinks, filled with Module1's handlers. Returns
        /// what the session manager reports, or SM_RESULT_FAIL when the runtime does not start or
        /// hands out no session manager.
        /// </summary>
        private static unsafe int AddDeviceCallback()
        {
            // The lock covers everything from runtime start to registration, so this set-up runs
            // as one step against any other code that locks commandLock.
            lock (commandLock)
            {
                // A result of 0 means the runtime did not start. Nothing has been allocated yet,
                // so returning here leaves no table behind.
                if (global::Module1.InitSpokesRuntime() == 0)
                    return (int)global::SMResult.SM_RESULT_FAIL;
                // Starting from null lets the check below catch a call that reports success but
                // writes no pointer.
                global::ISessionManager* sessionManager = null;
                if (global::Module1.getSessionManager(&sessionManager) != global::SMResult.SM_RESULT_SUCCESS || sessionManager == null)
                    return (int)global::SMResult.SM_RESULT_FAIL;

                // Each table is allocated at the size of its struct, for example 16 bytes for two
                // pointers in a 64-bit process. Every slot is filled before registerSinks, so the
                // runtime gets no empty entries.
                CallEventSink* callEvents = (CallEventSink*)global::Module1.CallEventSinkAllocate((uint)sizeof(CallEventSink));
                callEvents->onCallStateChanged = &global::Module1.CallEventSinkOnCallStateChangedEntry;
                callEvents->onCallRequest = &global::Module1.CallEventSinkOnCallRequestEntry;

                SessionManagerEventSink* sessionEvents = (SessionManagerEventSink*)global::Module1.SessionManagerEventSinkAllocate((uint)sizeof(SessionManagerEventSink));
                sessionEvents->onCallStateChanged = &global::Module1.SessionManagerEventSinkOnCallStateChangedEntry;
                sessionEvents->onDeviceStateChanged = &global::Module1.SessionManagerEventSinkOnDeviceStateChangedEntry;

                // Six entries make 48 bytes in a 64-bit process. The two device tables come from
                // @new, not from the sink allocators.
                CMDeviceEventCallback* deviceEvents = (CMDeviceEventCallback*)global::Module1.@new((uint)sizeof(CMDeviceEventCallback));
                deviceEvents->onTalkButtonPressed = &global::Module1.OnTalkButtonPressed;
                deviceEvents->onMuteStateChanged = &global::Module1.OnMuteStateChanged;
                deviceEvents->onButtonPressed = &global::Module1.OnButtonPressed;
                deviceEvents->onAudioStateChanged = &global::Module1.OnAudioStateChanged;
                deviceEvents->onFlashButtonPressed = &global::Module1.OnFlashButtonPressed;
                deviceEvents->onSmartButtonPressed = &global::Module1.OnSmartButtonPressed;

                // Five entries make 40 bytes in a 64-bit process.
                CMDeviceListenerCallback* deviceListener = (CMDeviceListenerCallback*)global::Module1.@new((uint)sizeof(CMDeviceListenerCallback));
                deviceListener->onBaseButtonPressed = &global::Module1.OnBaseButtonPressed;
                deviceListener->onATDStateChanged = &global::Module1.OnATDStateChanged;
                deviceListener->onBaseStateChanged = &global::Module1.OnBaseStateChanged;
                deviceListener->onHeadsetButtonPressed = &global::Module1.OnHeadsetButtonPressed;
                deviceListener->onHeadsetStateChanged = &global::Module1.OnHeadsetStateChanged;

                // The two device tables are kept as plain addresses in Module1, after all their
                // slots are set.
                global::Module1.DeviceEventCallback = (nint)deviceEvents;
                global::Module1.DeviceListenerCallback = (nint)deviceListener;
                // registerSinks is called through the session manager's own slot, with the manager
                // as its first argument. Its SMResult becomes the int result: 0 for success, 1 for
                // failure.
                return (int)sessionManager->registerSinks(sessionManager, deviceEvents, deviceListener, callEvents, sessionEvents);
            }
        }
    }
}

internal partial class Module1
{
    /// <summary>
    /// The two device callbacks that AddDeviceCallback handed to the runtime.
    /// </summary>
    internal static nint DeviceEventCallback;
    internal static nint DeviceListenerCallback;

    // The native entries of the four bool handlers: the runtime reads their answer as one byte.
    [UnmanagedCallersOnly]
    internal static unsafe byte CallEventSinkOnCallStateChangedEntry(global::HeadSets.Plantronics.PlantronicsSdkAdapter.CallEventSink* e, global::CallStateEventArgs* args) => CallEventSinkOnCallStateChanged(e, args) ? (byte)1 : (byte)0;
    /// <summary>
    /// UnmanagedCallersOnly lets &amp;method give a native function pointer, and only native code
    /// may call these methods.
    /// </summary>
    [UnmanagedCallersOnly]
    internal static unsafe byte CallEventSinkOnCallRequestEntry(global::HeadSets.Plantronics.PlantronicsSdkAdapter.CallEventSink* e, global::CallRequestEventArgs* args) => CallEventSinkOnCallRequest(e, args) ? (byte)1 : (byte)0;
    [UnmanagedCallersOnly]
    internal static unsafe byte SessionManagerEventSinkOnCallStateChangedEntry(global::HeadSets.Plantronics.PlantronicsSdkAdapter.SessionManagerEventSink* e, global::CallStateEventArgs* args) => SessionManagerEventSinkOnCallStateChanged(e, args) ? (byte)1 : (byte)0;
    [UnmanagedCallersOnly]
    internal static unsafe byte SessionManagerEventSinkOnDeviceStateChangedEntry(global::HeadSets.Plantronics.PlantronicsSdkAdapter.SessionManagerEventSink* e, global::DeviceStateEventArgs* args) => SessionManagerEventSinkOnDeviceStateChanged(e, args) ? (byte)1 : (byte)0;
}

// The argument blocks that the runtime fills. The handlers read them by offset: a state as the int
// at 0, mute as the byte at 8.
internal struct DeviceEventArgs
{
}

internal struct DeviceListenerEventArgs
{
}

internal struct CallStateEventArgs
{
}

internal struct CallRequestEventArgs
{
}

internal struct DeviceStateEventArgs
{
}

internal enum SMResult
{
    /// <summary>
    /// AddDeviceCallback returns these values as int, so a caller sees 1 both when the runtime
    /// fails to start and when no session manager comes back.
    /// </summary>
    SM_RESULT_SUCCESS = 0,
    SM_RESULT_FAIL = 1,
}

/// <summary>
/// What getSessionManager hands out: the entry that takes the adapter's sinks.
/// </summary>
internal unsafe struct ISessionManager
{
    /// <summary>
    /// The four tables are passed in a fixed order: device events, device listener, call sink,
    /// session manager sink. The call in AddDeviceCallback must keep that order.
    /// </summary>
    internal delegate* unmanaged<ISessionManager*, global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceEventCallback*, global::HeadSets.Plantronics.PlantronicsSdkAdapter.CMDeviceListenerCallback*, global::HeadSets.Plantronics.PlantronicsSdkAdapter.CallEventSink*, global::HeadSets.Plantronics.PlantronicsSdkAdapter.SessionManagerEventSink*, global::SMResult> registerSinks;
}
