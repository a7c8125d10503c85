/*
 * Defines four role values, numbered 0 to 3 in declaration order.
 */
namespace BrateNex.ClassLibrary.AppModels
{
	public enum IonRoles
	{
		Standard,
		Admin,
		Service,
		ION_Service,
	}
}
