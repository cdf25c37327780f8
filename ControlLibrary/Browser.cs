using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace ControlLibrary
{
    /// <summary>
    /// WebView2 ランタイムの確認とインストール
    /// </summary>
    public static class Browser
    {
        private const string ClientKey = @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string BootstrapperUrl = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

        private static bool HasVersion(RegistryHive hive, RegistryView view)
        {
            try
            {
                using (var root = RegistryKey.OpenBaseKey(hive, view))
                using (var key = root.OpenSubKey(ClientKey))
                {
                    string pv = key?.GetValue("pv") as string;
                    return !string.IsNullOrEmpty(pv) && "0.0.0.0" != pv;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsWebView2Installed()
        {
            return HasVersion(RegistryHive.LocalMachine, RegistryView.Registry32)
                || HasVersion(RegistryHive.LocalMachine, RegistryView.Registry64)
                || HasVersion(RegistryHive.CurrentUser, RegistryView.Default);
        }

        /// <summary>
        /// ブートストラップを folder に落として黙って実行し、終わるのを待つ
        /// </summary>
        public static async Task<bool> WebView2Setup(string folder)
        {
            try
            {
                string exe = Path.Combine(folder, "MicrosoftEdgeWebview2Setup.exe");
                byte[] data = await Libs.Http.GetByteArrayAsync(BootstrapperUrl);
                await File.WriteAllBytesAsync(exe, data);
                using (var process = Process.Start(new ProcessStartInfo(exe, "/silent /install") { UseShellExecute = true }))
                {
                    await process.WaitForExitAsync();
                }
                File.Delete(exe);
            }
            catch (Exception)
            {
            }
            return IsWebView2Installed();
        }
    }
}
