/*
 * Code-behind for the share window: it binds the given view model as DataContext, keeps a
 * remaining-character label against a limit of 100, and passes its own Close method to the view
 * model's share command so the window closes once sharing finishes.
 */
using FirstFloor.ModernUI.Windows.Controls;
using System.Windows.Input;
using FirstFloor.ModernUI.Presentation;
using System.Windows.Threading;
using System;
using Torlatro.Log;
using System.Windows;

namespace Torlatro.Acplay.Client.AppWindow
{
    /// <summary>
    /// Interaction logic for ShareWindow.xaml
    /// </summary>
    public partial class ShareWindow : ModernWindow
    {
        private readonly ShareWindowViewModel viewModel;

        public ShareWindow(ShareWindowViewModel viewModel)
        {
            this.viewModel = viewModel;
            InitializeComponent();
            this.DataContext = this.viewModel;
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // With 30 characters typed, the label reports 70 left.
            this.textRemaining.Text = "还可以输入" + (100 - this.inputingTextBox.Text.Length) + "个字符";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.inputingTextBox.Focus();
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            // Close runs only if the view model invokes the action; when the user is not logged in
            // it is not called and the window stays open.
            this.viewModel.ShareCommand.Execute(new Action(this.Close));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ImageControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the image file with the shell's default handler for its type.
            System.Diagnostics.Process.Start(this.viewModel.ImageFilePath);
        }
    }
}
