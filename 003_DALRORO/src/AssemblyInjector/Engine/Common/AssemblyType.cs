/*
 * Names the runtime kinds an assembly can target; FullNet is zero, so it is the default value.
 */
namespace DALRORO.AssemblyInjector.Engine.Common
{
	public enum AssemblyType
	{
		FullNet = 0,
		NetCF,
		Silverlight,
		WP7
	}
}
