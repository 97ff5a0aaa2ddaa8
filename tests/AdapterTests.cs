/*
 * Drives the headset adapter as a host does: each test connects, replays notifications through
 * HeadsetSdk.dll's PlayHeadsetEvent by sink and entry index, and checks the CallbackEvent raises
 * and trace lines that follow. Each test instance subscribes a recorder and a capturing trace
 * listener on construction and removes both in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using HeadSets.Plantronics.PlantronicsSdkAdapter;
using Xunit;

// The adapter's event and the module's state are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HeadSets.Tests
{
    public class AdapterTests : IDisposable
    {
        // The SDK stand-in's sinks; their entries come in the order of Module1's handlers.
        const int DeviceEvents = 0, DeviceListener = 1, CallEvents = 2, SessionEvents = 3;

        /// <summary>
        /// Arguments are the sink index, the entry within that sink, the state and the mute byte;
        /// only the call and device state test checks its return, and it expects 1.
        /// </summary>
        [DllImport("HeadsetSdk.dll")]
        static extern int PlayHeadsetEvent(int sink, int entry, int state, byte mute);

        readonly List<(EventType, int)> events = new();
        readonly TraceLines trace = new();

        public AdapterTests()
        {
            Trace.Listeners.Add(trace);
            Adapter.CallbackEvent += Record;
        }

        public void Dispose()
        {
            // xUnit builds one instance per test, and the event is static, so without this
            // unsubscribe it would keep firing the recorders of earlier instances.
            Adapter.CallbackEvent -= Record;
            Trace.Listeners.Remove(trace);
        }

        /// <summary>
        /// The sender is cast, so a raise whose sender is not an EventType would throw inside this
        /// handler.
        /// </summary>
        void Record(object sender, CallbackEventArgs e) => events.Add(((EventType)sender, e.Status));

        [Fact]
        public void ConnectThenMuteRaisesOneOnlyForAByteOfOne()
        {
            Assert.Equal(0, Adapter.HSConnected());

            PlayHeadsetEvent(DeviceEvents, 1, 0, 1);
            PlayHeadsetEvent(DeviceEvents, 1, 0, 0);
            // Byte 2 yields Status 0, yet the last trace line still reads True: the event carries
            // 1 only for a byte of exactly 1, while the trace reports any nonzero byte.
            PlayHeadsetEvent(DeviceEvents, 1, 0, 2);

            var mute = EventType.OnMuteStateChangedInCMDeviceEventCallback;
            Assert.Equal(new[] { (mute, 1), (mute, 0), (mute, 0) }, events);
            Assert.Equal("HeadSets: CMDeviceEventCallback::onMuteStateChanged = True", trace.Lines[^1]);
        }

        [Fact]
        public void CallAndDeviceStatesReachSubscribersWithTheirSender()
        {
            Assert.Equal(0, Adapter.HSConnected());

            // Each of these entries passes its state through as Status, under its own EventType
            // sender.
            Assert.Equal(1, PlayHeadsetEvent(CallEvents, 0, 3, 0));
            Assert.Equal(1, PlayHeadsetEvent(SessionEvents, 0, 4, 0));
            Assert.Equal(1, PlayHeadsetEvent(SessionEvents, 1, 5, 0));

            Assert.Equal(new[]
            {
                (EventType.OnCallStateChangedInCallEventSink, 3),
                (EventType.OnCallStateChangedInSessionManagerEventSink, 4),
                (EventType.OnDeviceStateChangedInSessionManagerEventSink, 5),
            }, events);
            Assert.Equal("HeadSets: OnDeviceStateChanged: State = 5", trace.Lines[^1]);
        }

        [Fact]
        public void EachNotificationWritesItsTraceLine()
        {
            Assert.Equal(0, Adapter.HSConnected());
            var notifications = new (int Sink, int Entry, string Line)[]
            {
                (DeviceEvents, 0, "onTalkButtonPressed"), (DeviceEvents, 2, "onButtonPressed"),
                (DeviceEvents, 3, "onAudioStateChanged"), (DeviceEvents, 4, "onFlashButtonPressed"),
                (DeviceEvents, 5, "onSmartButtonPressed"), (DeviceListener, 0, "onBaseButtonPressed"),
                (DeviceListener, 1, "onATDStateChanged"), (DeviceListener, 2, "onBaseStateChanged"),
                (DeviceListener, 3, "onHeadsetButtonPressed"), (DeviceListener, 4, "onHeadsetStateChanged"),
                (CallEvents, 1, "OnCallRequest"),
            };

            foreach (var (sink, entry, line) in notifications)
            {
                // State 0 with mute 0; none of these entries raise CallbackEvent, which the empty
                // events list after the loop confirms.
                PlayHeadsetEvent(sink, entry, 0, 0);
                Assert.Equal("HeadSets: " + line, trace.Lines[^1]);
            }
            Assert.Empty(events);
        }

        [Fact]
        public void DisconnectClearsTheDeviceCallbacks()
        {
            Assert.Equal(0, Adapter.HSConnected());
            // Connecting is expected to store both device callback handles as nonzero values, and
            // disconnecting to zero them.
            Assert.NotEqual(0, Module1.DeviceEventCallback);
            Assert.NotEqual(0, Module1.DeviceListenerCallback);

            Assert.Equal(0, Adapter.HSDisconnected());

            Assert.Equal(0, Module1.DeviceEventCallback);
            Assert.Equal(0, Module1.DeviceListenerCallback);
        }

        class TraceLines : TraceListener
        {
            public readonly List<string> Lines = new();
            /// <summary>
            /// Write and WriteLine both append one entry, so Lines[^1] is the most recent message
            /// whichever trace call produced it.
            /// </summary>
            public override void Write(string message) => Lines.Add(message);
            public override void WriteLine(string message) => Lines.Add(message);
        }
    }
}
