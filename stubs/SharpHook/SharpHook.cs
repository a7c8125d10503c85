// Stand-in for SharpHook (not served here), the OS-wide keyboard hook. It reads key chords from the
// program's standard input, one a line ("F11", "Ctrl+D"), and raises KeyPressed for each until the
// input ends or the hook is disposed. Only the members the program calls are declared.
using SharpHook.Native;

namespace SharpHook.Native
{
    public enum KeyCode { VcUndefined, VcD, VcN, VcP, VcT, VcF11 }

    [Flags]
    public enum ModifierMask { None = 0, LeftCtrl = 1 << 1, RightCtrl = 1 << 5 }

    public struct KeyboardEventData
    {
        public KeyCode KeyCode { get; set; }
    }

    public struct UioHookEvent
    {
        public ModifierMask Mask { get; set; }
    }
}

namespace SharpHook
{
    public static class ModifierMaskExtensions
    {
        public static bool HasCtrl(this ModifierMask mask) => (mask & (ModifierMask.LeftCtrl | ModifierMask.RightCtrl)) != 0;
    }

    public class KeyboardHookEventArgs(UioHookEvent rawEvent, KeyboardEventData data) : EventArgs
    {
        public UioHookEvent RawEvent { get; } = rawEvent;
        public KeyboardEventData Data { get; } = data;
    }

    public class TaskPoolGlobalHook : IDisposable
    {
        // One reader for the process: every running hook hears each line.
        static readonly object gate = new();
        static Task<string> pendingLine;

        public bool IsDisposed { get; private set; }

        public event EventHandler<KeyboardHookEventArgs> KeyPressed;

        static Task<string> NextLine()
        {
            lock (gate)
                return pendingLine ??= Task.Run(() => Console.In.ReadLine());
        }

        static void LineTaken(Task<string> line)
        {
            lock (gate)
                if (pendingLine == line) pendingLine = null;
        }

        public async Task RunAsync()
        {
            while (!IsDisposed)
            {
                var next = NextLine();
                var line = await next;
                // Let every hook waiting on this line see it before the next read starts.
                await Task.Yield();
                LineTaken(next);
                if (line == null) return;
                var mask = ModifierMask.None;
                var key = line.Trim();
                if (key.StartsWith("Ctrl+", StringComparison.OrdinalIgnoreCase))
                {
                    mask = ModifierMask.LeftCtrl;
                    key = key[5..];
                }
                if (!IsDisposed && Enum.TryParse("Vc" + key, true, out KeyCode code))
                    KeyPressed?.Invoke(this, new KeyboardHookEventArgs(new UioHookEvent { Mask = mask }, new KeyboardEventData { KeyCode = code }));
            }
        }

        public void Dispose() => IsDisposed = true;
    }
}
