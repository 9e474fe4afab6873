namespace Torlatro.DownloadCenter
{
    using FirstFloor.ModernUI.Presentation;

    /// <summary>
    /// One file of a torrent in the add-torrent dialog; unchecked files are left out of the download.
    /// </summary>
    public class BtFile : NotifyPropertyChanged
    {
        private bool m_isChecked;

        public string FilePath { get; set; }

        public string FileName { get; set; }

        public string FileType { get; set; }

        public long FileSize { get; set; }

        public bool IsChecked
        {
            get
            {
                return m_isChecked;
            }

            set
            {
                m_isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
    }
}
