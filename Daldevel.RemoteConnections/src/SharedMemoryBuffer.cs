using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Daldevel.Rdp.macOS
{
    public interface IMemoryBuffer
    {
        /// <summary>
        /// The address the buffer is mapped at.
        /// </summary>
        IntPtr Handle { get; }
    }

    /// <summary>
    /// A POSIX shared memory object that the native engine wrote, mapped into this process.
    /// </summary>
    public class SharedMemoryBuffer : IMemoryBuffer
    {
        const int O_RDONLY = 0, PROT_READ = 1, MAP_SHARED = 1;

        [DllImport("libc", SetLastError = true)]
        static extern int shm_open(string name, int flags, int mode);

        [DllImport("libc", SetLastError = true)]
        static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, long offset);

        [DllImport("libc")]
        static extern int close(int fd);

        SharedMemoryBuffer(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        /// <summary>
        /// Maps size bytes of the object named name, read-only.
        /// </summary>
        public static IMemoryBuffer NewInstanceRead(string name, int size)
        {
            var fd = shm_open("/" + name, O_RDONLY, 0);
            if (fd < 0)
            {
                throw new IOException($"shm_open /{name} failed: errno {Marshal.GetLastPInvokeError()}");
            }

            try
            {
                var address = mmap(IntPtr.Zero, (UIntPtr)size, PROT_READ, MAP_SHARED, fd, 0);
                if (address == new IntPtr(-1))
                {
                    throw new IOException($"mmap /{name} failed: errno {Marshal.GetLastPInvokeError()}");
                }
                return new SharedMemoryBuffer(address);
            }
            finally
            {
                close(fd);
            }
        }
    }
}
