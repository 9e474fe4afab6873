using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using FirstFloor.ModernUI.Presentation;
using System.Diagnostics;
using System.Windows;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Acplay.ClientLibrary.Provider;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// About.xaml 的交互逻辑
    /// </summary>
    public partial class About
    {
        public About()
        {
            InitializeComponent();
        }
    }

    public class AboutViewModel : NotifyPropertyChanged
    {
        public AboutViewModel()
        {
            // The executing assembly is the one containing this class, so the strings describe the
            // client, not the plugins.
            var assembly = Assembly.GetExecutingAssembly();
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // The constructor writes the backing fields directly and skips the setters, so no
            // PropertyChanged is raised for these values. The only exception is
            // ClientArchitecture, which is assigned through its property.
            _product = fileVersionInfo.ProductName + "(弹弹play客户端)";
            _version = assembly.GetName().Version.ToString();
            _author = fileVersionInfo.CompanyName;
            _copyright = fileVersionInfo.LegalCopyright;
            _clientOS = Environment.OSVersion.ToString();
            // This reports the operating system's bitness, not the current process's. A 32-bit
            // process on a 64-bit OS still gets true and the 64-bit label.
            _is64BitOS = Environment.Is64BitOperatingSystem;
            ClientArchitecture = _is64BitOS ? "64位" : "32位";
            var providers = CommentProviderFactory.GetAllProviders();
            // ToList takes a snapshot of the providers at construction. InternalName is the
            // runtime type's full name, so two providers of the same class would show the same
            // value.
            PluginInfoList = providers.Select(a => new PluginInfo
            {Name = a.DisplayName, InternalName = a.GetType().FullName, Version = a.Version.ToString()}).ToList();
        }

        #region 客户端信息
        private string _product;
        public string Product
        {
            get { return _product; }
            set { _product = value; OnPropertyChanged("Product"); }
        }
        private string _version;
        public string Version
        {
            get { return _version; }
            set { _version = value; OnPropertyChanged("Version"); }
        }
        private string _author;
        public string Author
        {
            get { return _author; }
            set { _author = value; OnPropertyChanged("Author"); }
        }
        private string _copyright;
        public string Copyright
        {
            get { return _copyright; }
            set { _copyright = value; OnPropertyChanged("Copyright"); }
        }
        private string _clientOS;
        public string ClientOS
        {
            get { return _clientOS; }
            set { _clientOS = value; OnPropertyChanged("ClientOS"); }
        }
        private bool _is64BitOS;
        public bool Is64BitOS
        {
            get { return _is64BitOS; }
            set { _is64BitOS = value; OnPropertyChanged("Is64BitOS"); }
        }
        private string _clientArchitecture;
        public string ClientArchitecture
        {
            get { return _clientArchitecture; }
            set { _clientArchitecture = value; OnPropertyChanged("ClientArchitecture"); }
        }

        private List<PluginInfo> _pluginInfoList;
        public List<PluginInfo> PluginInfoList
        {
            get { return _pluginInfoList; }
            // Only replacing the whole list notifies the view. Adding to or removing from the
            // existing List does not raise any event.
            set { _pluginInfoList = value; OnPropertyChanged("PluginInfoList"); }
        }
        #endregion
    }

    /// <summary>
    /// A plain record for one plugin row; its properties raise no change notifications, so later
    /// edits are not shown by bound views.
    /// </summary>
    public class PluginInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string InternalName { get; set; }
    }
}
