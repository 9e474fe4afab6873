namespace Zensatec.ClientModel
{
    /// <summary>
    /// How the current file got its match: not yet (or none found), picked without asking, or chosen by the user.
    /// </summary>
    public enum MatchType
    {
        NeedMatch,
        AutoMatch,
        ManualMatch
    }
}
