/*
 * Listens to system-wide key presses through a SharpHook TaskPoolGlobalHook and turns Ctrl+D,
 * Ctrl+N, Ctrl+T, Ctrl+P and F11 into KeyboardEvent notifications. SubscribeToKeys attaches the
 * handler and awaits the hook's run. UnsubscribeFromKeys detaches the handler and disposes the
 * hook.
 */
using SharpHook;

namespace BrateNex.Library.Services
{
    public class KeyboardWatcherService
    {
        public event EventHandler<KeyboardEvents> KeyboardEvent;

        private TaskPoolGlobalHook hook = new TaskPoolGlobalHook();
        public KeyboardWatcherService()
        {

        }

        public async void SubscribeToKeys()
        {
            try
            {
                // Replaces a hook that UnsubscribeFromKeys has disposed, so keys can be watched
                // again. Any exception from attaching or running the hook is swallowed.
                if (hook.IsDisposed == true)
                {
                    hook = new TaskPoolGlobalHook();
                }
                hook.KeyPressed += Hook_KeyPressed;
                await hook.RunAsync();
            }
            catch (Exception)
            { }


        }

        public void UnsubscribeFromKeys()
        {
            hook.KeyPressed -= Hook_KeyPressed;
            hook.Dispose();
        }

        private void Hook_KeyPressed(object sender, KeyboardHookEventArgs e)
        {
         
            if (e.Data.KeyCode == SharpHook.Native.KeyCode.VcD && e.RawEvent.Mask.HasCtrl())
            {
                { KeyboardEvent?.Invoke(this, KeyboardEvents.CTRL_D); }
            }

            if (e.Data.KeyCode == SharpHook.Native.KeyCode.VcN && e.RawEvent.Mask.HasCtrl())
            {
                { KeyboardEvent?.Invoke(this, KeyboardEvents.CTRL_N); }
            }

            if (e.Data.KeyCode == SharpHook.Native.KeyCode.VcT && e.RawEvent.Mask.HasCtrl())
            {
                { KeyboardEvent?.Invoke(this, KeyboardEvents.CTRL_T); }
            }

            if (e.Data.KeyCode == SharpHook.Native.KeyCode.VcP && e.RawEvent.Mask.HasCtrl())
            {
                { KeyboardEvent?.Invoke(this, KeyboardEvents.CTRL_P); }
            }

            // F11 fires with no modifier check, unlike the Ctrl combinations above.
            if (e.Data.KeyCode == SharpHook.Native.KeyCode.VcF11)
            {
                KeyboardEvent?.Invoke(this, KeyboardEvents.F11);
            }

        }
    }
}
