namespace AcplayApi.ClientLibrary
{
    /// <summary>
    /// Pages the title-bar commands go to.
    /// </summary>
    public static class UriPath
    {
        public const string UserLoginPage = "/Pages/User/User.xaml";
    }
}
