namespace Zensatec.ClientModel
{
    /// <summary>
    /// The kind of account the user signed in with.
    /// </summary>
    public enum OAuthType
    {
        Local,
        SinaWeibo
    }
}
