namespace Torlatro.Acplay.ClientLibrary.Service
{
    /// <summary>
    /// One instance of each service of the online comment service. They read the endpoint and the proxy on each
    /// request, so they may be taken before the settings are loaded.
    /// </summary>
    public static class ServiceFactory
    {
        public static IMatchService MatchService { get; } = new MatchService();

        public static ICommentService CommentService { get; } = new CommentService();

        public static IUserService UserService { get; } = new UserService();

        public static IPlayHistoryService PlayHistoryService { get; } = new PlayHistoryService();

        public static IUpdateService UpdateService { get; } = new UpdateService();

        public static IFilterService FilterService { get; } = new FilterService();

        public static ITvService TvService { get; } = new TvService();

        public static IEpTaskService EpTaskService { get; } = new EpTaskService();
    }
}
