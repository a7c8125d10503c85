using System.Runtime.CompilerServices;

namespace BrateNex.Tests;

static class TestAppData
{
    public static string Folder { get; private set; }
    public static string Exports => Path.Combine(Folder, "exports");

    [ModuleInitializer]
    internal static void Init()
    {
        Folder = Directory.CreateTempSubdirectory("bratenex-tests-").FullName;
        Environment.SetEnvironmentVariable("BRATENEX_APPDATA", Folder);
        Environment.SetEnvironmentVariable("BRATENEX_EXPORTS", Exports);
        // The keyboard stand-in reads key chords from standard input; tests type their own.
        Console.SetIn(TextReader.Null);
    }
}
