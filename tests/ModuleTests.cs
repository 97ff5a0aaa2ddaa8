/*
 * Checks Module1's static start-up and teardown state: what loading leaves set up, that unloading
 * runs both exit lists once and in order and frees the global lock, that the lock goes with its
 * last reference, and when NeedsInitialization holds. Tests that tear state down restore it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace HeadSets.Tests
{
    // Tests that tear the module down start it again as its loader does, since its state is static.
    public unsafe class ModuleTests
    {
        static readonly List<string> ran = new();
        static void First() => ran.Add("first");
        static void Second() => ran.Add("second");
        static void ProcessWide() => ran.Add("process-wide");

        // Appends an entry to an exit list as a registration would: stored encoded, end moved on.
        static void AddExitEntry(ref delegate*<void>* end, delegate*<void> entry)
        {
            // end is stored encoded, so it is decoded to find the free slot, the entry is written
            // there encoded, and end is re-encoded one slot further on.
            var last = (delegate*<void>*)Module1.DecodePointer(end);
            *last = (delegate*<void>)Module1.EncodePointer((void*)entry);
            end = (delegate*<void>*)Module1.EncodePointer(last + 1);
        }

        [Fact]
        public void LoadingTheLibraryStartsTheModule()
        {
            Assert.Equal(1, Module1.Initialized);
            Assert.True(Module1.NeedsUninitialization());
            Assert.True(Module1.IsLockInitialized());
            Assert.Equal(32u, Module1.__exit_list_size_m);
            Assert.Equal(32u, Module1.__exit_list_size_app_domain);
            // .NET 10 keeps AppDomain.ProcessExit's handlers in the event's private field.
            var processExit = (Delegate)typeof(AppDomain).GetField("ProcessExit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            Assert.Contains(processExit.GetInvocationList(), handler => handler.Method.Name == nameof(Module1.DomainUnload));
        }

        [Fact]
        public void UnloadRunsBothExitListsOnceAndReleasesTheLock()
        {
            ran.Clear();
            AddExitEntry(ref Module1.__onexitend_app_domain, &First);
            AddExitEntry(ref Module1.__onexitend_app_domain, &Second);
            AddExitEntry(ref Module1.__onexitend_m, &ProcessWide);

            Module1.DomainUnload(null, EventArgs.Empty);
            // The second unload finds both list sizes at 0, so RunExitList returns early and
            // nothing runs twice.
            Module1.DomainUnload(null, EventArgs.Empty);

            // RunExitList walks from the end back to the start, so Second runs before First; the
            // test expects the app-domain list to run before the process-wide one.
            Assert.Equal(new[] { "second", "first", "process-wide" }, ran);
            Assert.Equal(0, Module1.ModuleRefCount);
            Assert.Equal(0u, Module1.__exit_list_size_m);
            Assert.Equal(0u, Module1.__exit_list_size_app_domain);
            Assert.False(Module1.IsLockInitialized());
            Assert.False(Module1.NeedsUninitialization());

            // ResetUninitialized and LoadModule bring the module back as its loader would, taking
            // one module reference again.
            Module1.ResetUninitialized();
            Module1.LoadModule();
            Assert.Equal(1, Module1.ModuleRefCount);
            Assert.True(Module1.IsLockInitialized());
        }

        [Fact]
        public void TheLockIsFreedByTheReleaseThatBringsItsCountToZero()
        {
            int held = Module1.LockRefCount;
            object lockObject = Module1.GetLockObject();

            // With held at 3, two releases keep the same lock object, and the third frees it and
            // nulls LockHandle.
            for (int i = 1; i < held; i++)
                Module1.ReleaseLockReference();
            Assert.Same(lockObject, Module1.GetLockObject());
            Module1.ReleaseLockReference();
            Assert.True(Module1.LockHandle == null);

            for (int i = 0; i < held; i++)
                Module1.AddLockReference();
        }

        [Fact]
        public void EitherConditionAloneNeedsInitialization()
        {
            try
            {
                Module1.DefaultDomainInitializedPerProcess = false;
                // With the process-wide flag alone set to false, NeedsInitialization is true.
                Assert.True(Module1.NeedsInitialization());

                Module1.DefaultDomainInitializedPerProcess = true;
                Module1.DefaultDomainInitializedNative = false;
                Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
                Assert.True(Module1.NeedsInitialization());

                Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
                // A false native flag alone is not enough: the startup state must also be
                // uninitialized.
                Assert.False(Module1.NeedsInitialization());
            }
            finally
            {
                // Restores the values InitializeDefaultDomain sets, so a failed assertion leaves
                // no half-started state for other tests.
                Module1.DefaultDomainInitializedPerProcess = true;
                Module1.DefaultDomainInitializedNative = true;
                Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
            }
        }
    }
}
