using System.Reflection;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>
    /// バージョン情報と、バージョンダイアログに出す内容
    /// </summary>
    public class VersionInfo
    {
        public VersionInfo(Assembly asm)
        {
            // Revision is dropped from both forms. VersionNum only orders correctly while Minor
            // and Build stay below 100: 1.100.0 and 2.0.0 both give 20000.
            var ver = asm.GetName().Version;
            VersionStr = string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
            // 1.4.2 は 10402
            VersionNum = ver.Major * 10000 + ver.Minor * 100 + ver.Build;
        }

        public string VersionStr { get; private set; }
        public int VersionNum { get; private set; }
        public string Title { get; set; }
        public string VectorUrl { get; set; }
        public string Copyright { get; set; }
        public ImageSource IconImage { get; set; }
        public bool DarkMode { get; set; }
    }
}
