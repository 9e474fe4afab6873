namespace Zensatec.ClientModel
{
    /// <summary>
    /// Where the playing media comes from, as IContext.GetLoadType tells it.
    /// </summary>
    public enum LoadType
    {
        CurrentLocalFile,
        Uri
    }
}
