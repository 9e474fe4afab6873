/*
 * Shares text, alone or with an image file named by a string.
 */
namespace Zensatec.ClientModel
{
    public interface IShareManager
    {
        void ShareText(string text);

        void ShareTextAndImage(string text, string imageFile);
    }
}
