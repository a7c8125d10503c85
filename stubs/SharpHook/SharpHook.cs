// Stand-in for SharpHook (not served here), the OS-wide keyboard hook. It reads key chords from the
// program's standard input, one a line ("F11", "Ctrl+D"), and raises KeyPressed for each until the
// input ends or the hook is disposed. Only the members the program calls are declared.
using SharpHook.Native;

namespace SharpHook.Native
{
    public enum KeyCode { VcUndefined, VcD, VcP, VcT, VcF11 }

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
        public bool IsDisposed { get; private set; }

        public event EventHandler<KeyboardHookEventArgs> KeyPressed;

        public async Task RunAsync()
        {
            while (!IsDisposed && await Console.In.ReadLineAsync() is { } line)
            {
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
