// Plays the host application: it connects, prints the events the adapter raises, and plays the
// headset through the SDK stand-in's PlayHeadsetEvent (sink, entry, state, mute byte).
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using HeadSets.Plantronics.PlantronicsSdkAdapter;

Trace.Listeners.Add(new ConsoleTraceListener());
Adapter.CallbackEvent += (sender, e) => Console.WriteLine($"event {sender}: Status {e.Status}");

Console.WriteLine($"HSConnected returned {Adapter.HSConnected()}");
PlayHeadsetEvent(0, 1, 0, 1); // mute on
PlayHeadsetEvent(0, 1, 0, 0); // mute off
PlayHeadsetEvent(2, 0, 2, 0); // call state 2, through the call sink
PlayHeadsetEvent(3, 1, 1, 0); // device state 1, through the session manager sink
PlayHeadsetEvent(0, 0, 0, 0); // talk button pressed
Console.WriteLine($"HSDisconnected returned {Adapter.HSDisconnected()}");

[DllImport("HeadsetSdk.dll")]
static extern int PlayHeadsetEvent(int sink, int entry, int state, byte mute);
