using Zensatec.ClientModel;
using Torlatro.Injection;
using Torlatro.Share;

namespace Torlatro.Acplay.Client.Model.Implementation;

internal class ShareManager : GeneralInjected, IShareManager
{
    /// <summary>
    /// Gets or sets the user manager for account information to share
    /// </summary>
    [Inject]
    public IUserManager UserManager { get; set; }

    /// <summary>
    /// Gets or sets the maximum length of a shared text
    /// </summary>
    public int TextMaxLength { get; set; }

    /// <summary>
    /// Shared text is capped at 100 characters by default.
    /// </summary>
    public ShareManager()
    {
        TextMaxLength = 100;
    }

    /// <summary>
    /// Share a text message
    /// </summary>
    /// <param name="text">Text to share</param>
    public void ShareText(string text)
    {
        text = GetTrimmedText(text);
        var provider = GetProvider(UserManager.Status.UserType);
        provider.ShareText(text);
    }

    /// <summary>
    /// Share a text with an image
    /// </summary>
    /// <param name="text">Text to share</param>
    /// <param name="imageFile">Image to share</param>
    public void ShareTextAndImage(string text, string imageFile)
    {
        text = GetTrimmedText(text);
        var provider = GetProvider(UserManager.Status.UserType);
        provider.ShareTextAndImage(text, imageFile);
    }

    /// <summary>
    /// Trim a text to make sure it doesn't exceed a limit and append a tag
    /// </summary>
    /// <param name="text">Text to trim</param>
    /// <returns>Trimmed text</returns>
    private string GetTrimmedText(string text)
    {
        // The cap applies before the tag is appended, so the result can be up to the cap plus the
        // tag length; 150 characters become 100 plus "#ZensaTec".
        if (text.Length > TextMaxLength)
        {
            text = text.Substring(0, TextMaxLength);
        }
        text += "#ZensaTec";
        return text;
    }

    /// <summary>
    /// Get a share provider from the type of account
    /// </summary>
    /// <param name="type">The account type</param>
    /// <returns>A share provider</returns>
    private IShareProvider GetProvider(OAuthType type)
    {
        // The provider follows the linked account type; only QQ and Weibo map to a provider.
        IShareProvider provider = null;
        switch (type)
        {
            case OAuthType.Local:
                provider = Sharing.GetShareProvider(Providers.QQ);
                break;
            case OAuthType.SinaWeibo:
                provider = Sharing.GetShareProvider(Providers.Weibo);
                break;
            default: break;
        }
        // Credentials are copied from the current user status on every call, so a fresh login
        // takes effect on the next share.
        provider.AccessToken = this.UserManager.Status.AccessToken;
        provider.UserId = this.UserManager.Status.ExternalId;
        return provider;
    }
}
