/*
 * Checks SharedMemoryManager against a peer that maps the sections by name. CreateMemory makes a
 * Client section that WriteMemory fills and a Host section that ReadMemory reads. OpenMemory takes
 * the peer's side of the same pair: it reads what the creator writes and writes what the creator
 * reads.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using WelmeVan;
using Xunit;

namespace CylaLio.Tests
{
    /// <summary>
    /// The test plays the peer process, mapping the same named sections through the win32 stand-in.
    /// </summary>
    public class SharedMemoryManagerTests
    {
        const uint FILE_MAP_ALL_ACCESS = 0x000f001f;
        const uint Size = 16;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr OpenFileMapping(uint dwDesiredAccess, bool bInheritHandle, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh,
            uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

        [DllImport("kernel32.dll")]
        static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr hObject);

        static string NewName()
        {
            // A fresh GUID per test keeps its section and mutex names apart from other tests and
            // other runs.
            return "CylaLioTest" + Guid.NewGuid().ToString("N");
        }

        static byte[] PeerExchange(string section, byte[] write)
        {
            // A null handle here means no section of that name exists.
            IntPtr handle = OpenFileMapping(FILE_MAP_ALL_ACCESS, false, section);
            Assert.NotEqual(IntPtr.Zero, handle);
            // A length of 0 maps the whole section.
            IntPtr view = MapViewOfFile(handle, FILE_MAP_ALL_ACCESS, 0, 0, 0);
            Assert.NotEqual(IntPtr.Zero, view);
            var content = new byte[Size];
            // Reads before writing, so the result is the content the peer found.
            Marshal.Copy(view, content, 0, content.Length);
            if (write != null)
            {
                Marshal.Copy(write, 0, view, write.Length);
            }
            UnmapViewOfFile(view);
            CloseHandle(handle);
            return content;
        }

        [NetnsFact]
        public void StringsGoToAndFromThePeer()
        {
            string name = NewName();
            var manager = new SharedMemoryManager(name + "Mutex", Size);
            Assert.True(manager.CreateMemory(name));

            manager.WriteMemory("state=ready, é and more");
            byte[] expected = new byte[Size];
            // The UTF-8 text is longer than Size. Its first 16 bytes are "state=ready, " (13
            // bytes), é (2 bytes) and a space, so the cut falls after é, not inside it.
            Array.Copy(Encoding.UTF8.GetBytes("state=ready, é and more"), expected, Size);
            Assert.Equal(expected, PeerExchange(name + "Client", null));

            PeerExchange(name + "Host", Encoding.UTF8.GetBytes("command"));
            // The rest of the section is still zero, and the read returns just "command".
            Assert.Equal("command", manager.ReadMemory());
            // ReadMemory zeroed the Host section after reading it.
            Assert.Equal(new byte[Size], PeerExchange(name + "Host", null));

            manager.DeleteMemory();
            // A second DeleteMemory must not throw.
            manager.DeleteMemory();
        }

        [NetnsFact]
        public void OpenMemoryAndALaterCreateMemoryJoinTheExistingSections()
        {
            string name = NewName();
            var opener = new SharedMemoryManager(name + "Mutex", Size);
            // With no sections created yet, OpenMemory returns false.
            Assert.False(opener.OpenMemory(name));

            var creator = new SharedMemoryManager(name + "Mutex", Size);
            Assert.True(creator.CreateMemory(name));
            creator.WriteMemory("kept");

            var joiner = new SharedMemoryManager(name + "Mutex", Size);
            // CreateMemory on names that already exist returns true and keeps the content, as the
            // later read of "kept" shows.
            Assert.True(joiner.CreateMemory(name));
            Assert.True(opener.OpenMemory(name));
            Assert.Equal("kept", opener.ReadMemory());

            opener.WriteMemory("hello");
            Assert.Equal("hello", creator.ReadMemory());

            opener.DeleteMemory();
            joiner.DeleteMemory();
            creator.DeleteMemory();
        }
    }
}
