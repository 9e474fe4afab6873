/*
 * Holds the text and screenshot for a share and posts them through the injected share manager. The
 * constructor prefills the text from the current match's titles and records whether the user is
 * logged in, so the injected Context and UserManager must already be set when its body runs. The
 * share command checks the login, runs the upload on a background task and logs any failure. It
 * then invokes the Action passed as its parameter through DispatchHelper, which is how the window
 * closes itself.
 */
using Torlatro.Injection.ModernUI;
using System.Windows.Media.Imaging;
using Zensatec.ClientModel;
using System.Windows.Input;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using System.Threading.Tasks;
using System;
using Torlatro.Log;
using System.Windows.Threading;
using Torlatro.Injection;

namespace Torlatro.Acplay.Client.AppWindow
{
    public class ShareWindowViewModel : InjectedNotifyPropertyChanged
    {
        private string inputingText;
        private BitmapImage sharedImage;
        private string filePath;
        private bool isEnableEdit = true;
        private bool isUserLoggedIn = true;

        [Inject]
        public IShareManager ShareManager { get; set; }
        [Inject]
        public IContext Context { get; set; }
        [Inject]
        public IUserManager UserManager { get; set; }

        public string InputingText
        {
            get { return inputingText; }
            set
            {
                inputingText = value;
                OnPropertyChanged("InputingText");
            }
        }

        public BitmapImage SharedImage
        {
            get { return sharedImage; }
            set
            {
                sharedImage = value;
                OnPropertyChanged("SharedImage");
            }
        }

        public ICommand ShareCommand { get; set; }

        public ShareWindowViewModel()
        {
            ShareCommand = new RelayCommand(ShareCommandExecute);
            // Without a current match the text stays null. With one, the text is the prefix plus
            // the anime title, and ": " plus the episode title is added only when that title is
            // not blank.
            if (Context.CurrentMatch != null)
            {
                string showingtext = string.Format("我正在看{0}",Context.CurrentMatch.AnimeTitle);
                if (!string.IsNullOrWhiteSpace(Context.CurrentMatch.EpisodeTitle))
                {
                    showingtext += ": " + Context.CurrentMatch.EpisodeTitle;
                }
                this.InputingText = showingtext;
            }
            // Read once at construction; the IsUserLoggedIn setter raises no change notification.
            IsUserLoggedIn = this.UserManager.Status.LoginStatus == Zensatec.ClientModel.LoginStatus.LoggedIn;
        }

        public string ImageFilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                // The path must be absolute, because a relative path makes the Uri constructor
                // throw before the image is set; SharedImage then raises its own change
                // notification.
                SharedImage = new BitmapImage(new Uri(filePath, UriKind.Absolute));
            }
        }

        private void ShareCommandExecute(object obj)
        {
            // Editing is enabled again when the sign-in check fails, but stays disabled after a
            // share finishes.
            this.IsEnableEdit = false;
            if (this.UserManager.Status.LoginStatus != LoginStatus.LoggedIn)
            {
                ModernDialog.ShowMessage("请先在打开主窗口，菜单【帐户】->【登录】。\n当前没有登录到服务器。", "无法分享",System.Windows.MessageBoxButton.OK);
                this.IsEnableEdit = true;
                return;
            }
            // The share call runs off the calling thread, and the continuation runs whether that
            // call succeeded or faulted.
            Task.Factory.StartNew(() =>
            {
                this.ShareManager.ShareTextAndImage(this.InputingText, this.ImageFilePath);
            }).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // Returning true for each inner exception marks it handled, so the fault is
                    // logged and not rethrown.
                    t.Exception.Handle((ex) =>
                    {
                        Logger.Warning(ex);
                        return true;
                    });
                }
                // A parameter that is not an Action is ignored, so nothing is invoked and the
                // window is left open.
                Action action = obj as Action;
                if (action != null)
                {
                    DispatchHelper.Invoke(action, DispatcherPriority.Normal);
                }
            });
        }

        public bool IsEnableEdit
        {
            get { return isEnableEdit; }

            set 
            { 
                isEnableEdit = value;
                OnPropertyChanged("IsEnableEdit");
            }
        }

        public bool IsUserLoggedIn
        {
            get { return isUserLoggedIn; }
            set
            {
                isUserLoggedIn = value;
            }
        }
    }
}
