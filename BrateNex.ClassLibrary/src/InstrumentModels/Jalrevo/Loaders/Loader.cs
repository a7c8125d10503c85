using System.Reflection.PortableExecutable;
using System.Security.Cryptography;

namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.Loaders
{
	// No loaders exist


}
