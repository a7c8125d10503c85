/*
 * Exposes the firmware web service through one read-only property.
 */
namespace BrateNex.Library.Services.ION_Connect;

public interface IIONConnectWebService
{
    FirmwareWebService FirmwareWebService { get; }
}
