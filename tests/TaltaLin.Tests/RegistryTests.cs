/*
 * Tests MyHelper's theme and owner-list registry helpers, and MonitorReg's polling. xUnit builds a
 * new instance for each test, so the constructor and Dispose wrap every test in Clean. The tests
 * write values into the keys and read them back through MyHelper, or run MonitorReg on a thread
 * while changing the theme.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using TaltaLin.HelpFunc;
using Xunit;

namespace TaltaLin.Tests
{
    // The tests share the AppCenter registry keys, so they stay in one class and run one at a
    // time. Each removes the values it set, before and after.
    public class RegistryTests : IDisposable
    {
        public RegistryTests()
        {
            Clean();
        }

        public void Dispose()
        {
            Clean();
        }

        // The key and view that GetColorSetting reads.
        private static RegistryKey AppCenter()
        {
            // CreateSubKey opens the key for writing and makes it if it is missing, so Clean and
            // the tests also work where the key does not exist yet.
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .CreateSubKey("software\\gigabyte\\appcenter");
        }

        private static void Clean()
        {
            using (var key = AppCenter())
            {
                // With false, DeleteValue ignores a value that is absent, so Clean passes on a key
                // that is already clean.
                key.DeleteValue("color", false);
                key.DeleteValue("Type", false);
                key.DeleteValue("bg", false);
            }
            // This path is opened through the default registry view, unlike AppCenter.
            using (var key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\GIGABYTE\\AppCenter\\ApInfo\\Cloudstation_PC"))
            {
                key.DeleteValue("Owner", false);
            }
        }

        [Fact]
        public void GetColorSetting_ReadsTheThemeAtStart()
        {
            using (var key = AppCenter())
            {
                // With the values cleared, each setting first reads its default, then the test
                // writes values and checks what they read as.
                Assert.Equal("Blue", MyHelper.GetColorSetting("color"));
                key.SetValue("color", 3, RegistryValueKind.DWord);
                Assert.Equal("Red", MyHelper.GetColorSetting("color"));
                key.SetValue("color", 7, RegistryValueKind.DWord);
                Assert.Equal("Green", MyHelper.GetColorSetting("color"));

                Assert.Equal("0", MyHelper.GetColorSetting("Type"));
                key.SetValue("Type", "AOR");
                Assert.Equal("1", MyHelper.GetColorSetting("Type"));
                // A Type string other than AOR, here OTHER, reads back as 0.
                key.SetValue("Type", "OTHER");
                Assert.Equal("0", MyHelper.GetColorSetting("Type"));

                Assert.Equal("0", MyHelper.GetColorSetting("bg"));
                key.SetValue("bg", 2, RegistryValueKind.DWord);
                Assert.Equal("1", MyHelper.GetColorSetting("bg"));
                key.SetValue("bg", 0, RegistryValueKind.DWord);
                Assert.Equal("0", MyHelper.GetColorSetting("bg"));
            }
        }

        [Fact]
        public void MonitorReg_FollowsTheThemeUntilStopped()
        {
            var mr = new MonitorReg();
            // Seeding with the current readings means only the writes below count as changes.
            mr.SetColorValue(MyHelper.GetColorSetting("color"), MyHelper.GetColorSetting("bg"));
            var colChanged = new ManualResetEventSlim();
            var bgChanged = new ManualResetEventSlim();
            mr.ColChanged += (s, e) => colChanged.Set();
            mr.BGChanged += (s, e) => bgChanged.Set();
            var thread = new Thread(mr.DoWork);
            thread.Start();
            try
            {
                using (var key = AppCenter())
                {
                    // The test relies on color 1 reading differently from the cleared default
                    // while bg stays untouched, so only ColChanged may have fired.
                    key.SetValue("color", 1, RegistryValueKind.DWord);
                    // Waits up to 5 seconds, about ten polling rounds of 500 ms.
                    Assert.True(colChanged.Wait(5000));
                    Assert.False(bgChanged.IsSet);

                    key.SetValue("bg", 1, RegistryValueKind.DWord);
                    Assert.True(bgChanged.Wait(5000));
                }
            }
            finally
            {
                // In finally, so the worker thread stops even when an assertion fails; Join checks
                // that DoWork returns within 5 seconds.
                mr.RequestStop();
                Assert.True(thread.Join(5000));
            }
        }

        [Fact]
        public void OwnerList_AddsOnceAndRemovesOnlyTheSameEntry()
        {
            // Adding App twice must leave one entry, and removing App must leave MyApp, whose name
            // contains App.
            MyHelper.Add_to_Own_List("App");
            MyHelper.Add_to_Own_List("App");
            MyHelper.Add_to_Own_List("MyApp");
            Assert.Equal(new[] { "App", "MyApp" }, MyHelper.Get_OEM_Key("Owner"));

            MyHelper.Remove_OEM_Key("App", "Owner");
            Assert.Equal(new[] { "MyApp" }, MyHelper.Get_OEM_Key("Owner"));
        }
    }
}
