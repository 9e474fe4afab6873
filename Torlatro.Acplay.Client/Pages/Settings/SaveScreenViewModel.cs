/*
 * Backs the screenshot settings page: the save folder, the image format and the clipboard option.
 * Each property setter raises change notification, writes the value to
 * GlobalConfig.SaveScreen.Config and calls Save, so every edit is persisted at once. The
 * constructor loads the stored values through those same setters. As a result, opening the page
 * rewrites and saves the config three times.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Windows.Input;
using Zensatec.Configuration;
using FirstFloor.ModernUI.Presentation;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    public class SaveScreenViewModel : NotifyPropertyChanged
    {
        private string directoryPath;
        private string imageFormat;
        private bool saveToClipboard;
        /// <summary>
        /// Pairs of display text and stored value for the format picker; here both halves are the
        /// same string.
        /// </summary>
        private ObservableCollection<KeyValuePair<string,string>> imageFormats;

        public string DirectoryPath
        {
            get { return directoryPath; }
            set
            {
                directoryPath = value;
                OnPropertyChanged("DirectoryPath");
                // Because the setter persists the value, the browse and restore-default commands
                // need no separate save step.
                GlobalConfig.SaveScreen.Config.DirectoryPath = directoryPath;
                GlobalConfig.SaveScreen.Save();
            }
        }

        public ICommand BrowseDirectoryCommand { get; set; }
        public ICommand RestoreDefaultCommand { get; set; }
        public string ImageFormat
        {
            get { return imageFormat; }
            set
            {
                imageFormat = value;
                OnPropertyChanged("ImageFormat");
                GlobalConfig.SaveScreen.Config.Format = imageFormat;
                GlobalConfig.SaveScreen.Save();
            }
        }

        public bool SaveToClipboard
        {
            get { return saveToClipboard; }
            set
            {
                saveToClipboard = value;
                OnPropertyChanged("SaveToClipboard");
                GlobalConfig.SaveScreen.Config.SaveToClipboard = saveToClipboard;
                GlobalConfig.SaveScreen.Save();
            }
        }

        public ObservableCollection<KeyValuePair<string, string>> ImageFormats
        {
            get { return imageFormats; }
            set
            {
                imageFormats = value;
                OnPropertyChanged("ImageFormats");
            }
        }

        public SaveScreenViewModel()
        {
            // Only PNG, JPEG and BMP are offered, but this list does not constrain ImageFormat,
            // which takes any string, including one loaded from config.
            ImageFormats = new ObservableCollection<KeyValuePair<string, string>>
                           {
                               new KeyValuePair<string, string>("PNG", "PNG"),
                               new KeyValuePair<string, string>("JPEG", "JPEG"),
                               new KeyValuePair<string, string>("BMP", "BMP"),
                           };
            BrowseDirectoryCommand = new RelayCommand(a =>
                                                      {
                                                          var folderBrowserDialog = new FolderBrowserDialog();
                                                          folderBrowserDialog.ShowNewFolderButton = true;
                                                          folderBrowserDialog.Description = Properties.Resources.Save_Screenshot;
                                                          var result = folderBrowserDialog.ShowDialog();
                                                          // Any result other than Cancel applies the
                                                          // selection, so closing the dialog with OK updates
                                                          // and saves the path.
                                                          if (result != DialogResult.Cancel)
                                                          {
                                                              DirectoryPath = folderBrowserDialog.SelectedPath;
                                                          }
                                                      });
            // Restores a relative folder name rather than an absolute path.
            RestoreDefaultCommand = new RelayCommand(a => { DirectoryPath = @"Screenshots"; });
            // These assignments go through the setters, not the fields, so each one fires
            // PropertyChanged and saves the config.
            DirectoryPath = GlobalConfig.SaveScreen.Config.DirectoryPath;
            ImageFormat = GlobalConfig.SaveScreen.Config.Format;
            SaveToClipboard = GlobalConfig.SaveScreen.Config.SaveToClipboard;
        }
    }
}
