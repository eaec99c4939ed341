/*
 * Names the runtime kind an assembly targets; IAppConfig.AppType reports one.
 */
namespace DALRORO.AssemblyInjector.Engine.Common
{
    public enum AssemblyType
    {
        FullNet = 0,
        NetCF = 1,
        Silverlight = 2,
        WP7 = 3
    }
}
