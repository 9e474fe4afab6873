/*
 * Background command that installs a bundled TrueType font into the Windows fonts folder when it
 * isn't already there. CanExecute checks the fonts folder for the file by name. Execute copies the
 * file from a relative Font directory, registers it with GDI, broadcasts a font-change message and
 * records it in the profile fonts section. An uninstall helper removes the GDI registration and
 * deletes the copy.
 */
using System;
using Zensatec.ClientModel;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.IO;
namespace Torlatro.Acplay.Client.Command
{
    class FontInstallCommand:IBackgroundCommand
    {

        #region Dll
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int WriteProfileString(string lpszSectiton,string lpszKeyName,string lpszString);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(int hWnd, uint Msg,int wParam, int lParam);
        [DllImport("gdi32")] 
        private static extern int AddFontResource(string lpFileName);
        [DllImport("gdi32")] 
        private static extern int RemoveFontResource(string lpFileName);
        #endregion
        #region interface
        public async Task Execute(object parameter)
        {
            var targetFontName = "DFShaoNv-SB.ttf";
            // This is a relative path, so it resolves against the process's current working
            // directory, not necessarily the executable's folder.
            string targetFontPath = "Font" + Path.DirectorySeparatorChar+"DFShaoNv-SB.ttf";

            InstallFont(targetFontPath,targetFontName);

        }

        /// <summary> 
        /// 安装.ttf格式字体到系统 
        /// 返回非0则表示成功 
        /// </summary> 
        public static int InstallFont(string sFontPath,string sFontName)         
        {         
            string sSysFontPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts);         
            string fileName = Path.GetFileName(sFontPath);         
            string spath = Path.Combine(sSysFontPath, fileName);                 
            int iCnt = 0;         
            // When the file already exists, nothing is copied or registered and 0 is returned, the
            // same value as a failed registration.
            if (!File.Exists(spath))     
            {       
                // File.Copy throws if the source is missing or the fonts folder isn't writable,
                // and the exception propagates out of Execute.
                File.Copy(sFontPath, spath);     
                iCnt = AddFontResource(spath);                 
                //通知Windows应用程序加载 
                SendMessage(0xFFFF, /* WM_FONTCHANGE */0x001D,0,0);                 
                // 写入注册表，以便下次启动 
                WriteProfileString("fonts",sFontName,spath);         
            }         
           return iCnt;     
        } 
        /// <summary> 
        /// 判断某字体是否已安装在系统中 
        /// </summary> 
        private static bool IsFontInstalled(string sFont)     
        {         
            string ttfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), sFont);         
            return File.Exists(ttfile);     
        }         
        /// <summary>         
        /// 从系统中删除字体 
        /// </summary>         
        private static bool UnInstallFontFromFile(string sFontFileName)         
        {             
            string sysFont = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), sFontFileName);             
            // RemoveFontResource's result is ignored; only the delete decides the returned value.
            RemoveFontResource(sysFont); 
            try
            {
                File.Delete(sysFont);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }  
        #endregion
        public async Task<bool> CanExecute(object parameter)
        {
            return !IsFontInstalled("DFShaoNv-SB.ttf");
        }

     
    }
}
