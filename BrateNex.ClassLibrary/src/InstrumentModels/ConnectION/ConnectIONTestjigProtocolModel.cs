/*
 * Pairs a test-jig command code with its payload bytes.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
    public class ConnectIONTestjigProtocolModel
    {
        public IONCONNECTTJ_COMMANDS Command { get; set; }
        public byte[] Data { get; set; }
    }
}
