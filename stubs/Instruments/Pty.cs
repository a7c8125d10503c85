using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Instruments;

/// <summary>
/// A pseudo-terminal pair: the instrument reads and writes the master side, the program opens
/// SlavePath as its serial port. The line is raw, so bytes pass unchanged.
/// </summary>
public sealed class Pty : IDisposable
{
    [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int ptsname_r(int fd, byte[] buf, nint len);
    [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int when, byte[] termios);
    [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
    [DllImport("libc", SetLastError = true)] static extern nint read(int fd, byte[] buf, nint count);
    [DllImport("libc", SetLastError = true)] static extern nint write(int fd, byte[] buf, nint count);
    [DllImport("libc", SetLastError = true)] static extern int poll(ref PollFd fds, nuint nfds, int timeout);
    [DllImport("libc")] static extern int close(int fd);

    [StructLayout(LayoutKind.Sequential)]
    struct PollFd { public int fd; public short events; public short revents; }

    const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;
    readonly int fd;

    public string SlavePath { get; }

    public Pty()
    {
        fd = posix_openpt(O_RDWR | O_NOCTTY);
        if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
            throw new IOException($"openpt failed: {Marshal.GetLastWin32Error()}");
        var name = new byte[128];
        ptsname_r(fd, name, name.Length);
        SlavePath = System.Text.Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
        var termios = new byte[256];
        tcgetattr(fd, termios);
        cfmakeraw(termios);
        tcsetattr(fd, 0, termios);
    }

    /// <summary>
    /// Waits up to timeoutMs for bytes and returns what came (empty when none). While the program
    /// has the port closed the read fails, which also counts as nothing.
    /// </summary>
    public byte[] Read(int timeoutMs)
    {
        var pfd = new PollFd { fd = fd, events = POLLIN };
        if (poll(ref pfd, 1, timeoutMs) <= 0 || (pfd.revents & POLLIN) == 0)
        {
            if (pfd.revents != 0) Thread.Sleep(timeoutMs);
            return [];
        }
        var buf = new byte[4096];
        var n = read(fd, buf, buf.Length);
        return n > 0 ? buf[..(int)n] : [];
    }

    public void Write(byte[] data) => write(fd, data, data.Length);

    bool disposed;

    public void Dispose()
    {
        disposed = true;
        close(fd);
    }

    /// <summary>
    /// Opens a pty and answers what arrives on it with handle's reply, on a background thread.
    /// </summary>
    public static Pty Serve(Func<byte[], byte[]> handle)
    {
        var pty = new Pty();
        new Thread(() =>
        {
            while (!pty.disposed)
            {
                var data = pty.Read(100);
                if (data.Length == 0) continue;
                var reply = handle(data);
                if (reply.Length > 0) pty.Write(reply);
            }
        }) { IsBackground = true }.Start();
        return pty;
    }
}
