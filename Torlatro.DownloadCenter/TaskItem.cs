/*
 * Describes one download for both the UI and XML storage. Each property setter stores its value
 * and raises PropertyChanged, so bound views update. The XmlElement and XmlIgnore attributes split
 * the saved fields (Id, Title, State, TotalBytes, SavePath, Ignore) from the live ones (selection,
 * downloader, progress, byte counts, speed, remaining time). After loading from XML, the live
 * values hold their defaults and Downloader is null until something assigns it.
 */
using System.Xml.Serialization;
using Zensatec.Download;
using FirstFloor.ModernUI.Presentation;

namespace Torlatro.DownloadCenter
{
    public class TaskItem : NotifyPropertyChanged
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to rebuild items, while the
        /// other constructor attaches a live downloader.
        /// </summary>
        public TaskItem() {}
        public TaskItem(IDownloader downloader)
        {
            Downloader = downloader;
        }

        [XmlElement]
        public string Id { get; set; }

        private bool m_isSelected;

        [XmlIgnore]
        public bool IsSelected
        {
            get { return m_isSelected; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged, like
            // the other notifying setters here.
            set
            {
                m_isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Excluded from XML, so it never survives a save and load cycle.
        /// </summary>
        [XmlIgnore]
        public IDownloader Downloader { get; set; }

        private double m_progress;

        /// <summary>
        /// The downloader's fraction done, from 0 to 1: 30 of 120 bytes is 0.25.
        /// </summary>
        [XmlIgnore]
        public double Progress
        {
            get
            {
                return m_progress;
            }
            set
            {
                m_progress = value;
                OnPropertyChanged("Progress");
            }
        }

        private string m_title;

        [XmlElement]
        public string Title
        {
            get { return m_title; }
            set
            {
                m_title = value;
                OnPropertyChanged("Title");
            }
        }

        private DownloadState m_state;

        /// <summary>
        /// Saved to XML, so a restored task keeps its last state while DownloadedBytes, which is
        /// not saved, comes back as zero.
        /// </summary>
        [XmlElement]
        public DownloadState State
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
                OnPropertyChanged("State");
            }
        }

        private long m_totalBytes;

        /// <summary>
        /// Saved with the task, unlike DownloadedBytes, so a restored item still knows its full
        /// size.
        /// </summary>
        [XmlElement]
        public long TotalBytes
        {
            get
            {
                return m_totalBytes;
            }
            set
            {
                m_totalBytes = value;
                OnPropertyChanged("TotalBytes");
            }
        }

        private long m_downloadedBytes;

        [XmlIgnore]
        public long DownloadedBytes
        {
            get
            {
                return m_downloadedBytes;
            }
            set
            {
                m_downloadedBytes = value;
                OnPropertyChanged("DownloadedBytes");
            }
        }

        private long m_downloadSpeed;

        [XmlIgnore]
        public long DownloadSpeed
        {
            get
            {
                return m_downloadSpeed;
            }
            set
            {
                m_downloadSpeed = value;
                OnPropertyChanged("DownloadSpeed");
            }
        }

        private long m_remainTime;

        [XmlIgnore]
        public long RemainTime
        {
            get
            {
                return m_remainTime;
            }
            set
            {
                m_remainTime = value;
                OnPropertyChanged("RemainTime");
            }
        }

        private string m_savePath;

        [XmlElement]
        public string SavePath
        {
            get
            {
                return m_savePath;
            }
            set
            {
                m_savePath = value;
                OnPropertyChanged("SavePath");
            }
        }

        /// <summary>
        /// Written to XML as an element despite its name, and nothing in this class reads it.
        /// </summary>
        [XmlElement]
        public string Ignore { get; set; }
    }
}
