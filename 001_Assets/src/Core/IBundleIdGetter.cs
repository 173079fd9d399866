namespace ZENLANIX
{
    public interface IBundleIdGetter
    {
        string GetBundleID(string path);
    }
}
