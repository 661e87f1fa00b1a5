/*
 * Declares the single operation a host offers plugins: accepting one through Register.
 */
namespace SeldeLia.Plugins
{
    public interface IPluginHost
    {
        void Register(ISeldeLiaPlugin plugin);
    }
}
