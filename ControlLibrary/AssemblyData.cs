using System;
using System.IO;
using System.Reflection;

namespace ControlLibrary
{
    /// <summary>
    /// アセンブリ情報から作業フォルダを決める
    /// </summary>
    public static class AssemblyData
    {
        /// <summary>
        /// LocalApplicationData\会社名\製品名\ に file をつなげる。フォルダがなければ作る。
        /// </summary>
        public static string GetFilePath(Assembly asm, string file)
        {
            string company = asm.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
            string product = asm.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? asm.GetName().Name;
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), company, product);
            Directory.CreateDirectory(path);
            return Path.Combine(path, file);
        }
    }
}
