/*
 * Creates or rewrites Windows shortcut files that point at the running executable, through the
 * shell's ShellLink COM object. IShellLinkW sets the link's fields, and the same object cast to
 * IPersistFile loads and saves the .lnk file. Each public method makes one COM object and releases
 * it in a finally block, so the object is released even when loading or saving throws.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace ControlLibrary
{
    /// <summary>
    /// 実行中のプログラムへのショートカット (.lnk)
    /// </summary>
    public static class ShortCut
    {
        /// <summary>
        /// Fields left null are written as empty strings by Create.
        /// </summary>
        public class Param
        {
            public string description;
            public string arguments;
        }

        /// <summary>
        /// The methods are in the order of the native interface's table of functions, so COM calls
        /// reach the right entries only while this order and count are kept.
        /// </summary>
        [ComImport]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int cch, IntPtr findData, uint flags);
            void GetIDList(out IntPtr idl);
            void SetIDList(IntPtr idl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int cch);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string name);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder dir, int cch);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string dir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder args, int cch);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string args);
            void GetHotkey(out short hotkey);
            void SetHotkey(short hotkey);
            void GetShowCmd(out int showCmd);
            void SetShowCmd(int showCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder path, int cch, out int icon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string path, int icon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string path, uint reserved);
            void Resolve(IntPtr hwnd, uint flags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string file);
        }

        private static IShellLinkW NewLink()
        {
            // CLSID_ShellLink
            var type = Type.GetTypeFromCLSID(new Guid("00021401-0000-0000-C000-000000000046"));
            // Creates an instance of the CLSID_ShellLink class and casts it to IShellLinkW.
            return (IShellLinkW)Activator.CreateInstance(type);
        }

        /// <summary>
        /// 実行中のプログラムを指すようにする
        /// </summary>
        private static void SetTarget(IShellLinkW link)
        {
            string exe = Environment.ProcessPath;
            link.SetPath(exe);
            // The working directory is set to the executable's folder, so files it opens by
            // relative path are found next to it.
            link.SetWorkingDirectory(Path.GetDirectoryName(exe));
        }

        public static void Create(string linkPath, Param p)
        {
            IShellLinkW link = NewLink();
            try
            {
                SetTarget(link);
                // Null arguments and descriptions are passed as empty strings.
                link.SetArguments(p.arguments ?? "");
                link.SetDescription(p.description ?? "");
                ((IPersistFile)link).Save(linkPath, true);
            }
            finally
            {
                // Releases the COM object at once rather than waiting for garbage collection.
                Marshal.FinalReleaseComObject(link);
            }
        }

        /// <summary>
        /// from のリンクを実行中のプログラムに向けて to へ保存し、from を消す
        /// </summary>
        public static void Move(string from, string to)
        {
            IShellLinkW link = NewLink();
            try
            {
                ((IPersistFile)link).Load(from, 0);    // STGM_READ
                // Only the target and working directory are replaced; arguments, description and
                // other fields loaded from the old link are saved again unchanged.
                SetTarget(link);
                ((IPersistFile)link).Save(to, true);
            }
            finally
            {
                Marshal.FinalReleaseComObject(link);
            }
            // This line is reached only when loading and saving succeed, so the old link is kept
            // if either of them throws.
            File.Delete(from);
        }
    }
}
