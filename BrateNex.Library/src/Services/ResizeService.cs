/*
 * Relays resize notifications to subscribed async handlers; NotifyResize does nothing when nobody
 * has subscribed.
 */
namespace BrateNex.Library.Services
{
    public class ResizeService
    {
        public event Func<Task> OnResize;

        public async Task NotifyResize()
        {
            if (OnResize != null)
            {
                await OnResize();
            }
        }
    }
}
