/*
 * Exposes the ZENLANIX JSON helpers under FC through inheritance.
 */
namespace FC
{
    public class JSON : ZENLANIX.JSON
    {
    }
}
