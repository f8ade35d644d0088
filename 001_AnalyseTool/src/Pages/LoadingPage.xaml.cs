/*
 * Loading screen control that shows a random background picture from the application's embedded
 * images each time it loads, and shows status text that other threads can set through the
 * dispatcher. On a directory error it reveals a message with two choices: copy the running
 * executable to the desktop, start that copy and quit, or just quit.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using SessionManager.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace AnalyseTool.Pages
{
    /// <summary>
    /// LoadingPage.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingPage : UserControl
    {
        private readonly string[] _imageFiles = new[]
        {
            "CarBackgroundImage02.png",
            "CarBackgroundImage03.png",
            "CarBackgroundImage05.jpg",
            "CarBackgroundImage08.jpg",
            "CarBackgroundImage09.png",
            "CarBackgroundImage10.png",
            "CarBackgroundImage11.png",
            "CarBackgroundImage12.png",
            "CarBackgroundImage13.jpg",
            "CarBackgroundImage14.jpg"
        };

        private bool HasCopyToDesktop = true;
        private bool HasReturn = true;
        
        public LoadingPage()
        {
            InitializeComponent();
            // The pick happens on Loaded, not in the constructor, so a fresh image is chosen every
            // time the control is loaded into a view.
            this.Loaded += (s, a) => SetRandomImage();
        }

        /// <summary>
        /// One generator is shared by every instance of the page.
        /// </summary>
        private static readonly Random _rnd = new Random();
        private void SetRandomImage()
        {
            // Next(Length) returns 0 to Length - 1, so with ten names any index from 0 to 9 can be
            // chosen.
            string name = _imageFiles[_rnd.Next(_imageFiles.Length)];
            Uri uri = new Uri("pack://application:,,,/CustomResources/Images/" + name, UriKind.Absolute);

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = uri;
            // OnLoad reads the whole image during EndInit, and Freeze then makes the bitmap
            // read-only so it can be shared across threads.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze(); 

            BackgroundImage.Source = bitmap;
        }

        public void SetString(string text)
        {
            // Invoke waits until the text is set on the UI thread, so callers on any thread can
            // use this.
            this.Dispatcher.Invoke(() =>
            {
                StartUpTextBlock.Text = text;
            });
        }

        public async void ShowDirectoryErrorMsg()
        {
            this.Dispatcher.Invoke(() =>
            {
                DirErrorMsg.Visibility = Visibility.Visible;
            });

            MsgCopyToDesktop.Click += async (sender, args) =>
            {
                string appPath = Environment.ProcessPath;
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The copy runs off the UI thread so the window stays responsive. A copy left by an
                // earlier run is replaced.
                await Task.Run(() => System.IO.File.Copy(appPath, System.IO.Path.Combine(desktopPath, "AnalyseTool2.exe"), true));

                // The new copy is started and the application closed only if the file is found on
                // the desktop; otherwise the message stays open.
                if (System.IO.File.Exists(System.IO.Path.Combine(desktopPath, "AnalyseTool2.exe")))
                {
                    Process.Start(System.IO.Path.Combine(desktopPath, "AnalyseTool2.exe"));

                    Application.Current.Shutdown();
                }
                    
            };

            MsgOk.Click += (sender, args) =>
            {
                // This button quits without copying anything.
                Application.Current.Shutdown();
            };
        }
    }
}
