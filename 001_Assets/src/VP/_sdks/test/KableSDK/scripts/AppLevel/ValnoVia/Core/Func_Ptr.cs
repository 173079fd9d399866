/*
 * A parameterless callback type, used for named test actions.
 */
namespace ValnoVia.Core
{
	public delegate void Func_Ptr();
}
