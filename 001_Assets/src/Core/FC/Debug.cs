/*
 * Exposes the ZENLANIX logging helpers under FC through inheritance.
 */
namespace FC
{
    public class Debug : ZENLANIX.Debug
    {
    }
}
